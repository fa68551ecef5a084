/*
 * A lot (delivery group) of a document line with its quantity, and whether it was checked.
 */
using Hydra.Enova;
using Worm;
using Worm.Ui.Core;

namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// The table name is used without the default schema, as TableFlags.NoDefaultSchema asks.
    /// </summary>
    [DbTable("HMDocumentLot", TableFlags.NoDefaultSchema)]
    public class HMDocumentLot : ManufactureObject<HMDocumentLot>
    {
        /// <summary>
        /// Cache for DocumentLine, emptied by Clear so that the next read loads the line again by
        /// DocumentLineId.
        /// </summary>
        private HmDocumentLine _documentLine;

        [DbField(FieldFlags.Indexed)]
        public int DocumentId { get; set; }

        [DbField(FieldFlags.Indexed)]
        public int DocumentLineId { get; set; }

        [DbField(50)]
        public string Shortcut { get; set; }

        [DbField(50)]
        public string Lot { get; set; }

        [DbField]
        public double Quantity { get; set; }

        [DbField]
        public ObjectState State { get; set; }

        public HmDocumentLine DocumentLine
        {
            // Loads the line on first read and keeps it until Clear or a new value is set.
            get => _documentLine ?? (_documentLine = DbObject<HmDocumentLine>.Get(DocumentLineId));
            set
            {
                // Keeps both ids in step with the line; a null line sets ZeroId and leaves
                // DocumentId as it was.
                DocumentLineId = value?.Id ?? ZeroId;
                _documentLine = value;
                if (value != null)
                    DocumentId = value.DocumentId;
            }
        }

        /// <summary>
        /// The ERP lot of the line's article.
        /// </summary>
        public LotGroup LotGroup => string.IsNullOrEmpty(Lot) ? null : LotGroup.Get(Lot, DocumentLine?.Article);

        public override void Clear()
        {
            // After the base reset the cached line is dropped too, or a stale line would outlive
            // its id.
            base.Clear();
            _documentLine = null;
        }
    }
}
