using System.Linq;
using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Dostawca towaru.
    /// </summary>
    [DbTable("HM.DT", TableFlags.Cached)]
    public class ArticleSupplier : DbObject<ArticleSupplier>
    {
        [DbField("idtw")]
        private int _articleId;

        [DbField("idkh")]
        private int _contractorId;

        /// <summary>
        /// Pobiera zestaw dostawców dla towaru.
        /// </summary>
        /// <param name="article">Towar dla którego pobierani są dostawcy.</param>
        public static DbSet<Contractor> LoadSuppliers(Article article)
        {
            var ids = Where(s => s._articleId == article.Id).Load().Select(s => s._contractorId).Distinct();
            return Contractor.WhereIn(c => c.Id, ids).Load();
        }
    }
}
