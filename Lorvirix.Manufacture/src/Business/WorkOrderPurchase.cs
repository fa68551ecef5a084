/*
 * Zapotrzebowanie produkcji (MM to work in progress): the items that work orders need moved from
 * a store to production, closed once all are moved.
 */
using System;
using Hydra.Core;
using Hydra.Enova;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// A production requirement header that implements IDocument; its lines are MasterPurchase rows
    /// that point back by WorkOrderPurchaseId, and its definition, store and contractor are read by
    /// id and cached until Clear.
    /// </summary>
    [DbTable("WorkOrderPurchase")]
    public class WorkOrderPurchase : ManufactureObject<WorkOrderPurchase>, IDocument
    {
        private DocumentDef _documentDef;
        private Store _store;
        private Contractor _contractor;
        private DbSet<MasterPurchase> _purchases;

        [DbField(50, FieldFlags.Indexed)]
        public string Shortcut { get; set; }

        [DbField(255)]
        public string Name { get; set; }

        /// <summary>
        /// Serial is stored as a plain number beside Shortcut; nothing here assigns it.
        /// </summary>
        [DbField]
        public int Serial { get; set; }

        [DbField]
        public int DocumentDefId { get; set; }

        [DbField]
        public int StoreId { get; set; }

        [DbField]
        public int ContractorId { get; set; }

        [DbField]
        public DateTime Date { get; set; }

        [DbField]
        public DateTime Term { get; set; }

        [DbField(1000)]
        public string Description { get; set; }

        [DbField]
        public PurchaseState PurchaseState { get; set; }

        public IDocumentDef DocumentDef
        {
            get => _documentDef ?? (_documentDef = DbObject<DocumentDef>.Get(DocumentDefId));
            // The setter takes any IDocumentDef: the Id is always written, but a value that is not
            // a DocumentDef caches null, so the next read loads the DocumentDef by that Id. Store
            // and Contractor below work the same way.
            set { DocumentDefId = value?.Id ?? ZeroId; _documentDef = value as DocumentDef; }
        }

        public IStore Store
        {
            get => _store ?? (_store = DbObject<Store>.Get(StoreId));
            set { StoreId = value?.Id ?? ZeroId; _store = value as Store; }
        }

        public IContractor Contractor
        {
            get => _contractor ?? (_contractor = DbObject<Contractor>.Get(ContractorId));
            set { ContractorId = value?.Id ?? ZeroId; _contractor = value as Contractor; }
        }

        /// <summary>
        /// A new purchase gets an empty set; a saved one loads its MasterPurchase rows ordered by
        /// Id.
        /// </summary>
        public DbSet<MasterPurchase> Purchases => _purchases ?? (_purchases = IsNew
            ? new DbSet<MasterPurchase>()
            : DbObject<MasterPurchase>.Where(p => p.WorkOrderPurchaseId == Id).OrderBy(p => p.Id).Load());

        /// <summary>
        /// The lines of the purchase, each for its work order.
        /// </summary>
        public DbSet<MasterPurchase> Lines => Purchases;

        public override void Clear()
        {
            base.Clear();
            _documentDef = null;
            _store = null;
            _contractor = null;
            _purchases = null;
        }

        public override string ToString()
        {
            // Shows the Shortcut, which is null until set.
            return Shortcut;
        }
    }
}
