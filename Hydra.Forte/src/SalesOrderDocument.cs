/*
 * Sales order header in the order table with its own type filter, implementing
 * ISalesOrderDocument. Kind and catalog are fetched by id on first read and then kept, so changing
 * KindId or CatalogId afterwards does not refresh them.
 */
namespace Hydra.Forte
{
    using global::Forte.Api;
    using Hydra.Core;
    using Worm;

    [DbTable("HM.ZO", "typ=1", TableFlags.TempStorageFake | TableFlags.LocalStorage)]
    public class SalesOrderDocument : CommercialDocument<SalesOrderDocument, SalesOrderDocumentLine>, ISalesOrderDocument
    {
        SalesOrderDocumentKind _kind;
        SalesOrderDocumentCatalog _catalog;

        /// <summary>
        /// LooseLink fetches this class when SecondBase has this value.
        /// </summary>
        public override HmBase Base { get { return HmBase.SalesOrderDocument; } }
        public SalesOrderDocumentKind Kind => _kind ?? (_kind = SalesOrderDocumentKind.GetOrCreate(KindId));
        public SalesOrderDocumentCatalog Catalog => _catalog ?? (_catalog = SalesOrderDocumentCatalog.GetOrCreate(CatalogId));
    }
}
