using System;
using Worm;

namespace Hydra.Enova
{
    /// <summary>
    /// Kod własny kontrahenta
    /// </summary>
    [DbTable("KodyTwrKontrah", Flags = TableFlags.AllowKey)]
    public sealed class ArticleContractorCode : EnovaObject<ArticleContractorCode>
    {
        #region fields

        private ForeignCode _foreignCode;

        private Article _article;

        private Contractor _contractor;

        /// <summary>
        /// Id kontrahenta
        /// </summary>
        [DbField("Kontrahent")]
        public int ContractorId { get; set; }

        /// <summary>
        /// Id towaru 
        /// </summary>
        [DbField("Towar")]
        public int ArticleId { get; set; }

        /// <summary>
        /// Id kodu kontrahenta
        /// </summary>
        [DbField("Kod")]
        public int ForeignCodeId { get; set; }

        #endregion

        #region properties

        /// <summary>
        /// Kod kontrahenta
        /// </summary>
        public ForeignCode ForeignCode
        {
            get { return _foreignCode ?? (_foreignCode = Get<ForeignCode>(ForeignCodeId)); }
            set { ForeignCodeId = (_foreignCode = value)?.Id ?? ZeroId; }
        }

        /// <summary>
        /// Obiekt towaru
        /// </summary>
        public Article Article
        {
            get { return _article ?? (_article = Get<Article>(ArticleId)); }
            set { ArticleId = (_article = value)?.Id ?? ZeroId; }
        }

        /// <summary>
        /// Obiekt kontrahenta
        /// </summary>
        public Contractor Contractor
        {
            get { return _contractor ?? (_contractor = Get<Contractor>(ContractorId)); }
            set { ContractorId = (_contractor = value)?.Id ?? ZeroId; }
        }

        #endregion

        #region methods

        /// <summary>
        /// Pobiera kody własne dla danego towaru
        /// </summary>
        public static DbSet<ArticleContractorCode> Load(Article article)
        {
            return Where(acc => acc.ArticleId == article.Id).Load();
        }

        #endregion
    }
}
