using Hydra.Core;
using Worm;

namespace Hydra.Enova
{      
    /// <summary>
    /// Towar w magazynie
    /// </summary>
    [DbTable("TowarMagazyn", Flags = TableFlags.AllowKey)]
    public class ArticleMinMax : EnovaObject<ArticleMinMax>
    {   
        #region fields

        private Store _store;

        #endregion

        #region properties

        /// <summary>
        /// Id towaru
        /// </summary>
        [DbField("Towar")]
        public int ArticleId { get; set; }

        /// <summary>
        /// Id magazynu
        /// </summary>
        [DbField("Magazyn")]
        public int StoreId { get; set; }

        /// <summary>
        /// Minimalny stan towaru
        /// </summary>
        [DbField("StanMinimumValue")]
        public double MinStockQuantity { get; set; }

        /// <summary>
        /// Symbol jm dla minimalnego stanu
        /// </summary>
        [DbField("StanMinimumSymbol")]
        public string MinStockSymbol { get; set; }

        /// <summary>
        /// Maksymalny stan towaru
        /// </summary>
        [DbField("StanMaximumValue")]
        public double MaxStockQuantity { get; set; }

        /// <summary>
        /// Symbol jm dla maksymalnego stanu
        /// </summary>
        [DbField("StanMaximumSymbol")]
        public string MaxStockSymbol { get; set; }

        /// <summary>
        /// Obiekt magazynu
        /// </summary>
        public Store Store => _store ?? (_store = Get<Store>(StoreId));

        #endregion
    }
}
