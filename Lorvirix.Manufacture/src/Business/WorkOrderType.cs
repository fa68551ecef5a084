/*
 * Typ zlecenia (ZP, ZPN, ZPZ ...): the ERP document definitions, relations and stores with which
 * the issues of its work orders are booked.
 */
using Hydra.Enova;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// A work order type that names the document definitions, relation definitions and stores with
    /// which issues are booked, one set for input and one for output; the navigation properties
    /// load from their id field and are cached until Clear.
    /// </summary>
    [DbTable("WorkOrderType")]
    public class WorkOrderType : ManufactureObject<WorkOrderType>
    {
        private DocumentDef _inputDocumentDef;
        private DocumentDef _outputDocumentDef;
        private RelationDef _inputDocumentRelationDef;
        private RelationDef _outputDocumentRelationDef;
        private Store _inputStore;

        /// <summary>
        /// The symbol is indexed and up to 20 characters; ToString shows it.
        /// </summary>
        [DbField(20, FieldFlags.Indexed)]
        public string Symbol { get; set; }

        [DbField(255)]
        public string Name { get; set; }

        [DbField]
        public int InputDocumentDefId { get; set; }

        [DbField]
        public int InputDocumentRelationDefId { get; set; }

        [DbField]
        public int InputStoreId { get; set; }

        [DbField]
        public int OutputDocumentDefId { get; set; }

        [DbField]
        public int OutputDocumentRelationDefId { get; set; }

        /// <summary>
        /// OutputStoreId is stored as an id only, with no navigation property beside it.
        /// </summary>
        [DbField]
        public int OutputStoreId { get; set; }

        /// <summary>
        /// The state given to output documents is stored with the type.
        /// </summary>
        [DbField]
        public DocumentState OutputDocumentState { get; set; }

        /// <summary>
        /// The products are received (PW) on the last process of the routing.
        /// </summary>
        [DbField]
        public bool GoodsReceiptOnLastProcess { get; set; }

        public DocumentDef InputDocumentDef
        {
            // Each definition is read by its id on first access and cached; setting it writes the
            // id and the cache, null giving ZeroId.
            get => _inputDocumentDef ?? (_inputDocumentDef = DbObject<DocumentDef>.Get(InputDocumentDefId));
            set { InputDocumentDefId = value?.Id ?? ZeroId; _inputDocumentDef = value; }
        }

        public RelationDef InputDocumentRelationDef
        {
            get => _inputDocumentRelationDef ?? (_inputDocumentRelationDef = DbObject<RelationDef>.Get(InputDocumentRelationDefId));
            set { InputDocumentRelationDefId = value?.Id ?? ZeroId; _inputDocumentRelationDef = value; }
        }

        public Store InputStore
        {
            get => _inputStore ?? (_inputStore = DbObject<Store>.Get(InputStoreId));
            set { InputStoreId = value?.Id ?? ZeroId; _inputStore = value; }
        }

        public DocumentDef OutputDocumentDef
        {
            get => _outputDocumentDef ?? (_outputDocumentDef = DbObject<DocumentDef>.Get(OutputDocumentDefId));
            set { OutputDocumentDefId = value?.Id ?? ZeroId; _outputDocumentDef = value; }
        }

        public RelationDef OutputDocumentRelationDef
        {
            get => _outputDocumentRelationDef ?? (_outputDocumentRelationDef = DbObject<RelationDef>.Get(OutputDocumentRelationDefId));
            set { OutputDocumentRelationDefId = value?.Id ?? ZeroId; _outputDocumentRelationDef = value; }
        }

        /// <summary>
        /// Clearing drops every cached definition and the input store so they reload from their
        /// ids.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _inputDocumentDef = null;
            _outputDocumentDef = null;
            _inputDocumentRelationDef = null;
            _outputDocumentRelationDef = null;
            _inputStore = null;
        }

        public override string ToString()
        {
            // Shows the Symbol, which stays null if it was never set.
            return Symbol;
        }
    }
}
