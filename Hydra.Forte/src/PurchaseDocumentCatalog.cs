/*
 * Catalog node for purchase documents, with a static root node that is fetched once and shared by
 * all callers.
 */
namespace Hydra.Forte
{
    using Worm;

    [DbTable("HM.XT", "root=2300", TableFlags.TempStorageFake | TableFlags.LocalStorage)]
    public sealed class PurchaseDocumentCatalog : Catalog<PurchaseDocumentCatalog>
    {
        static PurchaseDocumentCatalog _root;
        public static PurchaseDocumentCatalog CatalogRoot => _root ?? (_root = GetOrCreate(2500));

        /// <summary>
        /// Runs a fresh query on every read, unlike the cached root.
        /// </summary>
        public DbSet<PurchaseDocument> Documents => DbObject<PurchaseDocument>.Where(dok => dok.CatalogId == Id).Load();
        /// <summary>
        /// Loads the documents of every catalog id in FlattenedChildrenIds with one WhereIn query.
        /// </summary>
        public DbSet<PurchaseDocument> FlattenedDocuments => DbObject<PurchaseDocument>.WhereIn(dok => dok.CatalogId, FlattenedChildrenIds).Load();
    }
}
