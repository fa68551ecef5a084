/*
 * Maps the article catalog tree and loads its articles, either for one catalog or for that catalog
 * together with all of its descendants.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
	[DbTable("HM.XT", "root=2200")]
	public sealed class ArticleCatalog : Catalog<ArticleCatalog>, IArticleCatalog
	{
		private static ArticleCatalog _root;

		public static ArticleCatalog CatalogRoot
		{
			// A shared static cache: the first access loads or creates catalog 2200, and later
			// reads reuse it.
			get { return _root ?? (_root = GetOrCreate(2200)); }
		}

		public DbSet<Article> GetArticles()
		{
			return Article.Where(article => article.CatalogId == Id).Load();
		}

		public DbSet<Article> GetFlattenedArticles()
		{
			// The subtree id list includes this catalog's own id, so its direct articles are
			// returned as well.
			return Article.WhereIn(article => article.CatalogId, FlattenedChildrenIds).Load();
		}

		IEnumerable<IArticleCatalog> IArticleCatalog.FlattenedParents
		{
			get { return FlattenedParents; }
		}

		IEnumerable<IArticleCatalog> IArticleCatalog.Children
		{
			get { return Children; }
		}
	}
}
