/*
 * Maps the per-article unit-of-measure conversion rows of the PrzelTow table. The Article property
 * lazily loads and caches the linked article from ArticleId, and its setter keeps the id and the
 * cached object in step.
 */
using System;
using Worm;

namespace Hydra.Enova
{
    /// <summary>
    /// Przeliczniki jednostek miary dla towarów.
    /// </summary>
    [DbTable("PrzelTow", Flags = TableFlags.Inserted | TableFlags.Update)]
    public sealed class ArticleUmRate : UmRateBase<ArticleUmRate>
    {
        private Article _article;

        /// <summary>
        /// Identyfikator towaru.
        /// </summary>
        [DbField("Towar")]
        public int ArticleId { get; set; }

        /// <summary>
        /// Towar.
        /// </summary>
        public Article Article
        {
            get => _article ?? (_article = DbObject<Article>.Get(ArticleId));
            set
            {
                // A null article stores ZeroId instead of keeping the old id, so the id never
                // points to a different article than the cached one.
                ArticleId = value?.Id ?? ZeroId;
                _article = value;
            }
        }

        public ArticleUmRate() { }
    }
}
