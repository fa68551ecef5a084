/*
 * Catalog node for purchase orders, with a shared static root and queries for orders filed
 * directly in this node or under any id from FlattenedChildrenIds.
 */
namespace Hydra.Forte
{
    using Worm;

    [DbTable("HM.XT", "root=2800", TableFlags.TempStorageFake | TableFlags.LocalStorage)]
    public sealed class PurchaseOrderDocumentCatalog : Catalog<PurchaseOrderDocumentCatalog>
    {
        static PurchaseOrderDocumentCatalog _root;
        /// <summary>
        /// Fetched once and shared by all callers.
        /// </summary>
        public static PurchaseOrderDocumentCatalog CatalogRoot => _root ?? (_root = GetOrCreate(2800));
        /// <summary>
        /// Both document properties query again on every read.
        /// </summary>
        public DbSet<PurchaseOrderDocument> Documents => DbObject<PurchaseOrderDocument>.Where(order => order.CatalogId == Id).Load();
        public DbSet<PurchaseOrderDocument> FlattenedDocuments => DbObject<PurchaseOrderDocument>.WhereIn(order => order.CatalogId, FlattenedChildrenIds).Load();
    }
}
