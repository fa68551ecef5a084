/*
 * Maps an article kind record and loads the articles that reference its id.
 */
using System.Linq.Expressions;
using Worm;

namespace Hydra.Forte
{
	[DbTable("HM.TW", "typ=110")]
	public class ArticleKind : HmObject<ArticleKind>
	{
		public DbSet<Article> Articles
		{
			get { return Article.Where(article => article.KindId == Id).Load(); }
		}
	}
}
