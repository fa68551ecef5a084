using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Represents catalog listed in TBELEMENT by the 'XT'.
	/// </summary>
	[DbTable("HM.XT", Criterion = "root=2500")]
	public sealed class StoreDocumentCatalog : Catalog<StoreDocumentCatalog>
	{
		static StoreDocumentCatalog _root;

		/// <summary>
		/// Gets the global storedocument catalog.
		/// </summary>
		public static StoreDocumentCatalog CatalogRoot
		{
			get { return _root ?? (_root = DbObject<StoreDocumentCatalog>.GetOrCreate(2500)); }
		}
		public DbSet<StoreDocument> Documents
		{
			get { return Where<StoreDocument>(dok => dok.CatalogId == Id).Load(); }
		}

		public DbSet<StoreDocument> FlattenedDocuments
		{
			get { return DbObject<StoreDocument>.WhereIn<int>(dok => dok.CatalogId, FlattenedChildrenIds).Load(); }
		}
	}

}
