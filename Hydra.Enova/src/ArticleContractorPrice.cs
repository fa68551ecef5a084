using System;
using Hydra.Core;
using Worm;

namespace Hydra.Enova
{
    [DbTable("CenyIndywidualne", Flags = TableFlags.AllowKey)]
    public class ArticleContractorPrice : DbObject<ArticleContractorPrice>
    {
        #region properties

        /// <summary>
        /// Id towaru
        /// </summary>
        [DbField("Towar")]
        public int ArticleId { get; set; }

        /// <summary>
        /// Id kontrahenta
        /// </summary>
        [DbField("Kontrahent")]
        public int ContractorId { get; set; }
        
        /// <summary>
        /// Wartość cengi netto
        /// </summary>
        [DbField("NettoValue")]
        public double NetValue { get; set; }

        /// <summary>
        /// Waluta ceny netto
        /// </summary>
        [DbField("NettoSymbol")]
        public string NetCurrency { get; set; }

        /// <summary>
        /// Wartość ceny brutto
        /// </summary>
        [DbField("BruttoValue")]
        public double GrossValue { get; set; }

        /// <summary>
        /// Waluta ceny brutto
        /// </summary>
        [DbField("BruttoSymbol")]
        public string GrossCurrency { get; set; }

        /// <summary>
        /// Skonstruowana cena
        /// </summary>
        public Price Price => new Price
        {
            NetValue = NetValue,
            NetCurrency = NetCurrency,
            GrossCurrency = GrossCurrency,
            GrossValue = GrossValue,
            ArticleId = ArticleId
        };
            

        #endregion

        #region methods

        /// <summary>
        /// Pobiera ceny indywidualne dla podanego towaru
        /// </summary>
        /// <param name="article">Towar</param>
        public static DbSet<ArticleContractorPrice> Load(Article article)
        {
            return Where(acp => acp.ArticleId == article.Id).Load();
        }

        /// <summary>
        /// Pobiera ceny indywidualne dla podanego kontrahenta (obojętnie jako płatnika czy odbiorcy dokumentu)
        /// </summary>
        public static DbSet<ArticleContractorPrice> Load(IContractor contractor)
        {
            return Where(acp => acp.ContractorId == contractor.Id).Load();
        }

        #endregion

        #region static

        /// <summary>
        /// Pobiera indywidualną cenę kontrahenta na dany artykuł
        /// </summary>
        /// <param name="contractorId">Id kontrahenta</param>
        /// <param name="articleId">Id artykułu</param>
        public static ArticleContractorPrice Get(int contractorId, int articleId)
        {
            return GetCached(p => p.ContractorId == contractorId && p.ArticleId == articleId)
                   ?? Get<ArticleContractorPrice>(p => p.ContractorId == contractorId && p.ArticleId == articleId);
        }

        #endregion
    }
}
