/*
 * Base model for location steps. It keeps the user's picks as a lot shortcut, an article id and a
 * source location id, and resolves them lazily into cached entities. Unresolved lookups return a
 * new entity, so callers test IsNew rather than null. Only setting ArticleId clears cached values.
 * It drops the article and the lot, so the lot is found again for the new article.
 */
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using System.Collections.Generic;
using System.Linq;
using Lorvirix.Manufacture.Location;
using Worm;
using Location = Lorvirix.Manufacture.Location.Location;

namespace Logistyka.Web.Models
{
    public abstract class LocationData : StepData
    {
        private int _articleId;
        private Article _article;
        protected LotGroup _lot;
        private List<IArticle> _articles;
        private Location _source;

        protected LocationData() { }

        public string LotShortcut { get; set;}

        public int SourceId { get; set; }

        public int ArticleId
        {
            get
            {
                return _articleId;
            }
            set
            {
                _articleId = value;
                _article = null;
                _lot = null;
            }
        }

        public double Quantity { get; set; }

        public string CleanLotShortcut
        {
            get
            {
                return LotExtensions.CleanLot(LotShortcut);
            }
        }

        public Article Article
        {
            get
            {
                // A missing article yields a fresh Article on each access, because only a loaded
                // one is cached.
                return _article ?? (_article = DbObject<Article>.Get(ArticleId)) ?? new Article();
            }
        }

        public virtual LotGroup Lot
        {
            get
            {
                // Finds or creates the lot for the cleaned shortcut. It passes the article id only
                // when an article is chosen, and null otherwise.
                return _lot ?? (_lot = LotExtensions.GetOrCreate(CleanLotShortcut, null, Article.IsNew ? new int?() : Article.Id));
            }
        }

        public List<IArticle> Articles
        {
            get
            {
				string cleanLotShortcut = CleanLotShortcut;
				// Lists the distinct articles of every lot sharing the cleaned shortcut. It is
				// cached on first use.
				return _articles ?? (_articles = DbObject<LotGroup>.Where(l => l.Shortcut == cleanLotShortcut).Load().Select(l => l.Article).Distinct().ToList());
            }
        }

        public Location Source
        {
            get
            {
                return _source ?? (_source = DbObject<Location>.Get(SourceId)) ?? new Location();
            }
        }
        /// <summary>
        /// Article is never null, so the empty-string branch is not reached.
        /// </summary>
        public string ProductShortcut => Article != null ? ((NamedEnovaObject<Article>)Article).Shortcut : string.Empty;
        protected bool HasOneArticle => Articles.Count == 1;
        /// <summary>
        /// A configured unit for location operations overrides the article's own unit. An article
        /// without a unit gives an empty string.
        /// </summary>
        public string Um
        {
            get
            {
                if (string.IsNullOrEmpty(Settings.Instance.LocationOperationUm))
                {
                    return (Article == null || string.IsNullOrWhiteSpace(Article.Um)) ? string.Empty : Article.Um;
                }
                return Settings.Instance.LocationOperationUm;
            }
        }
    }
}
