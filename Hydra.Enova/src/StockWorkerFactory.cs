/*
 * Supplies StockWorker instances keyed by store shortcut, with the empty string standing for no
 * store filter. Keys lists that empty key first, then every store's shortcut with its name.
 * CreateWorker reuses one worker per key.
 */
namespace Hydra.Enova
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Linq;

    using Worm;

    #endregion

    public class StockWorkerFactory : WorkerFactory<StockWorker, Article>
    {
        #region Fields

        private readonly Dictionary<string, StockWorker> _workers = new Dictionary<string, StockWorker>();

        private Dictionary<object, string> _keys;

        #endregion

        #region Constructors and Destructors

        public StockWorkerFactory()
        {
        }

        public StockWorkerFactory(Article context)
            : base(context)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// A store shortcut that repeats, or one that is empty, makes ToDictionary throw.
        /// </summary>
        public override Dictionary<object, string> Keys =>
        this._keys
        ?? (this._keys = new [] { new KeyValuePair<object, string>(string.Empty, "Wszytkie") }.Concat(
                   DbObject<Store>.All().Load().ToDictionary(pd => (object)pd.Shortcut, pd => pd.Name))
                   .ToDictionary(kv => kv.Key, kv => kv.Value));

        #endregion

        #region Methods

        /// <summary>
        /// The cache is keyed by shortcut alone, so a later call with the same key returns the
        /// worker built for the first article.
        /// </summary>
        protected override StockWorker CreateWorker(object key, Article article)
        {
            var s = (string)key;
            StockWorker worker;
            if (!this._workers.TryGetValue(s, out worker))
            {
                worker = new StockWorker(article, s);
                this._workers.Add(s, worker);
            }

            return worker;
        }

        #endregion
    }
}
