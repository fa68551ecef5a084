/*
 * Supplies one PriceWorker per price definition for an article. Keys lists every PriceDef name as
 * both key and label, loaded once, and CreateWorker casts the key back to that name. Duplicate
 * names make ToDictionary throw.
 */
namespace Hydra.Enova
{
    using System.Collections.Generic;
    using System.Linq;

    using Worm;

    public class PriceWorkerFactory : WorkerFactory<PriceWorker, Article>
    {
        private Dictionary<object, string> _keys;

        public PriceWorkerFactory()
        {
        }

        public PriceWorkerFactory(Article context)
            : base(context)
        {
        }

        public override Dictionary<object, string> Keys =>
        this._keys
        ?? (this._keys = DbObject<PriceDef>.All().Load()
              .ToDictionary(pd => (object)pd.Name, pd => pd.Name));

        protected override PriceWorker CreateWorker(object key, Article article)
        {
            return new PriceWorker((string)key, article);
        }
    }
}
