using System;
using Worm;

namespace Hydra.Enova
{
    /// <summary>
    /// Powiązanie towaru z dostawcą
    /// </summary>
    [DbTable("DostawcyTowaru", Flags = TableFlags.AllowKey)]
    public class ArticleSupplier : DbObject<ArticleSupplier>
    {
        private Article _article;
        private Contractor _contractor;

        /// <summary>
        /// Id towaru
        /// </summary>
        [DbField("Towar")]
        public int ArticleId { get; set; }

        /// <summary>
        /// Id dostawcy
        /// </summary>
        [DbField("Dostawca")]
        public int ContractorId { get; set; }

        /// <summary>
        /// Czy podstawowy dostawca
        /// </summary>
        [DbField("Domyslny")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Zwarcaca dni potrzebne na dostawę
        /// </summary>
        [DbField("CzasDostawy")]
        public int DeliveryDays { get; set; }

        public Article Article => _article ?? (_article = Get<Article>(ArticleId));

        public Contractor Contractor => _contractor ?? (_contractor = Get<Contractor>(ContractorId));

        #region static

        /// <summary>
        /// Pobiera powiązanie towaru z domyślnym dostawcą
        /// </summary>
        /// <param name="article">Towar</param>
        internal static ArticleSupplier Get(Article article)
        {
            return Get<ArticleSupplier>(
                asu => asu.ArticleId == article.Id
                       && asu.IsDefault);
        }

        /// <summary>
        /// Pobiera informacje o dostawcach dla wskazanego towaru
        /// </summary>
        /// <param name="article">Towar</param>
        public static DbSet<ArticleSupplier> Load(Article article)
        {
            return Where(asu => asu.ArticleId == article.Id).Load();
        }

        #endregion
    }
}
