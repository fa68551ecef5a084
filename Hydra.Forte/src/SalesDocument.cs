/*
 * Sales document header in the commercial document table, separated from purchase documents by its
 * type filter. Kind and catalog come from KindId and CatalogId and are cached after the first
 * read.
 */
namespace Hydra.Forte
{
    using global::Forte.Api;
    using Worm;

    [DbTable("HM.DK", "typ=0", TableFlags.TempStorageFake | TableFlags.LocalStorage)]
    public class SalesDocument : CommercialDocument<SalesDocument, SalesDocumentLine>
    {
        SalesDocumentKind _kind;
        SalesDocumentCatalog _catalog;

        /// <summary>
        /// LooseLink fetches this class when a link's SecondBase has this value.
        /// </summary>
        public override HmBase Base { get { return HmBase.SalesDocument; } }
        public SalesDocumentKind Kind => _kind ?? (_kind = SalesDocumentKind.GetOrCreate(KindId));
        public SalesDocumentCatalog Catalog => _catalog ?? (_catalog = SalesDocumentCatalog.GetOrCreate(CatalogId));
    }
}
