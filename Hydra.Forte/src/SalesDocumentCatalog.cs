/*
 * Catalog node for sales documents, with a lazily fetched static root and two queries. One returns
 * documents filed directly under this node, the other documents under any id from
 * FlattenedChildrenIds.
 */
using Worm;

namespace Hydra.Forte
{
    [DbTable("HM.XT", "root=2300", TableFlags.TempStorageFake | TableFlags.LocalStorage)]//2300
    public sealed class SalesDocumentCatalog : Catalog<SalesDocumentCatalog>
    {
        static SalesDocumentCatalog _root = null;
        /// <summary>
        /// Static field, so once set the root is shared by every caller.
        /// </summary>
        public static SalesDocumentCatalog CatalogRoot => _root ?? (_root = GetOrCreate(2500));

        public DbSet<SalesDocument> Documents => DbObject<SalesDocument>.Where(dok => dok.CatalogId == Id).Load();
        public DbSet<SalesDocument> FlattenedDocuments => DbObject<SalesDocument>.WhereIn(dok => dok.CatalogId, FlattenedChildrenIds).Load();
    }
}
