using System;
using System.Linq;
using Worm;
using Hydra.Core;
using Forte.Api;

namespace Hydra.Forte
{
    [DbTable("HM.XT", "root=2700", Flags = TableFlags.UseAutomaticCache | TableFlags.DisableSecurity)]
    public sealed class SalesOrderDocumentCatalog : Catalog<SalesOrderDocumentCatalog>
    {
        private static SalesOrderDocumentCatalog _root;
        public new static SalesOrderDocumentCatalog CatalogRoot => _root ?? (_root = DbObject<SalesOrderDocumentCatalog>.GetOrCreate(2700));

        /// <summary>
        /// Gets a list of documents that are in this catalog and not in any other.
        /// </summary>
        public DbSet<SalesOrderDocument> Documents
        {
            get { return Worm.DbObject<SalesOrderDocument>.Where(order => order.CatalogId == this.Id).Load(); }
        }

        /// <summary>
        /// Gets a list of documents that are in this catalog and all children catalogs if any.
        /// </summary>
        public DbSet<SalesOrderDocument> FlattenedDocuments
        {
            get { return DbObject<SalesOrderDocument>.WhereIn(order => order.CatalogId, FlattenedChildrenIds).Load(); }
        }
    }
}
