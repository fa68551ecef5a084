/*
 * Gives an article's price for one named price definition, looked up each time Price is read.
 */
using System.ComponentModel;
using Hydra.Core;
using Worm;

namespace Hydra.Enova
{
    public class PriceWorker : IWorker<Article>
    {
        private readonly Article _article;
        private readonly string _priceName;

        public PriceWorker(Article article)
        {
            _article = article;
        }

        public PriceWorker(string key, Article article) : this(article)
        {
            _priceName = key;
        }
        
        /// <summary>
        /// Cena towaru wg definicji
        /// </summary>
        [Description("Cena")]
        public Price Price
        {
            get
            {
                // Returns null when no definition is found. The one-argument constructor leaves
                // _priceName null, and that null is still passed to PriceDef.Get.
                return PriceDef.Get(_priceName) is var priceDef && priceDef == null
                    ? null
                    : _article.GetPrice(priceDef);
            }
        }
    }
}
