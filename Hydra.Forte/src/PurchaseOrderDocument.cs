/*
 * Purchase order header stored in the order table under its own type filter, adding an income date
 * column to the common commercial fields. Kind and catalog are looked up by id on first read and
 * kept for the life of the object.
 */
namespace Hydra.Forte
{
    using System;
    using global::Forte.Api;
    using Worm;

    [DbTable("HM.ZO", "typ=203", TableFlags.TempStorageFake | TableFlags.LocalStorage)]
    public class PurchaseOrderDocument : CommercialDocument<PurchaseOrderDocument, PurchaseOrderDocumentLine>, IHmDocument
    {
        PurchaseOrderDocumentKind _kind;
        PurchaseOrderDocumentCatalog _catalog;

        [DbField("datawplywu")]
        public DateTime IncomeDate { get; set; }

        /// <summary>
        /// LooseLink fetches this class when a link's SecondBase has this value.
        /// </summary>
        public override HmBase Base { get { return HmBase.PurchaseOrderDocument; } }
        public PurchaseOrderDocumentKind Kind => _kind ?? (_kind = PurchaseOrderDocumentKind.GetOrCreate(KindId));
        public PurchaseOrderDocumentCatalog Catalog => _catalog ?? (_catalog = PurchaseOrderDocumentCatalog.GetOrCreate(CatalogId));
    }
}
