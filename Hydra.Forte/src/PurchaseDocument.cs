/*
 * Purchase documents share the commercial document table with sales documents and are told apart
 * by the type filter in DbTable. Kind and catalog are resolved from KindId and CatalogId on first
 * read and then cached.
 */
namespace Hydra.Forte
{
    using global::Forte.Api;
    using Worm;

    [DbTable("HM.DK", "typ=202", TableFlags.TempStorageFake | TableFlags.LocalStorage)]
    public class PurchaseDocument : CommercialDocument<PurchaseDocument, PurchaseDocumentLine>, IHmDocument
    {
        PurchaseDocumentKind _kind;
        PurchaseDocumentCatalog _catalog;

        /// <summary>
        /// LooseLink fetches this class when a link's SecondBase has this value.
        /// </summary>
        public override HmBase Base { get { return HmBase.PurchaseDocument; } }
        public PurchaseDocumentKind Kind => _kind ?? (_kind = PurchaseDocumentKind.GetOrCreate(KindId));
        public PurchaseDocumentCatalog Catalog => _catalog ?? (_catalog = PurchaseDocumentCatalog.GetOrCreate(CatalogId));
    }
}
