/*
 * Maps rows that link an article to a substitute article, with a numerator/denominator factor,
 * unit names and a two-way flag. Load returns only an article's direct rows. LoadAll first walks
 * the forward chain through substitute ids. It then walks the rows where the article appears as a
 * two-way substitute, and for each of those it adds the forward chain of the row's source article.
 * Distinct removes rows reached by more than one path. Each recursive walk keeps its own set of
 * visited article ids, so cycles end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Worm;

namespace Hydra.Enova
{
    [DbTable("ZamiennikiTowaru", TableFlags.HasSQLId | TableFlags.VirtualFolders)]
    public sealed class Substitute : DbObject<Substitute>
    {
        private Article _article;

        private Article _articleSubstitute;

        [DbField("Towar")]
        public int ArticleId { get; set; }

        [DbField("Zamiennik")]
        public int ArticleSubstituteId { get; set; }
        
        [DbField("WspolczynnikNum")]
        public int NumFactor { get; set; }
        
        [DbField("WspolczynnikDen")]
        public int DenFactor { get; set; }
        
        [DbField("JednostkaTow")]
        public string ArticleUm { get; set; }

        [DbField("JednostkaZam")]
        public string SumbtituteUm { get; set; }
        
        [DbField("Dwustronny")]
        public bool IsDoubleSide { get; set; }

        public Article Article
        {
            // Loaded lazily by ArticleId and cached; setting null stores ZeroId.
            get => _article ?? (_article = DbObject<Article>.Get(ArticleId));
            set
            {
                _article = value;
                ArticleId = _article == null ? ZeroId : _article.Id;
            }
        }
        public Article ArticleSubstitute
        {
            get => _articleSubstitute ?? (_articleSubstitute = DbObject<Article>.Get(ArticleSubstituteId));
            set
            {
                _articleSubstitute = value;
                ArticleSubstituteId = _articleSubstitute == null ? ZeroId : _articleSubstitute.Id;
            }
        }

        public static DbSet<Substitute> Load(Article parent)
        {
            // Only the direct rows whose ArticleId equals the parent's id; nothing is followed
            // recursively.
            return Where(rl => rl.ArticleId == parent.Id).Load();
        }

        public static IEnumerable<Substitute> LoadAll(Article parent)
        {
            // Distinct drops rows reached through several paths, using the equality that
            // Substitute inherits.
            return All(parent).Distinct();
        }

        private static IEnumerable<Substitute> All(Article parent)
        {
            foreach (var row in LoadNested(parent))
                yield return row;

            // For each two-way row that points back at the parent, the row itself comes first and
            // is then followed by the forward chain of its source article.
            foreach (var sub in LoadFromRevert(parent))
            {
                yield return sub;
                
                foreach (var row in LoadNested(sub.Article))
                {
                    // The source article's forward chain contains the reverse row that was just
                    // yielded, because its ArticleId is that article, so the row is skipped here.
                    if (sub != row)
                        yield return row;
                }
            }
        }
        
        private static IEnumerable<Substitute> LoadNested(Article parent)
        {
            // Every top-level call starts a fresh visited set, so separate walks share no state.
            return LoadNested(parent, new HashSet<int>());
        }

        private static IEnumerable<Substitute> LoadNested(Article parent, HashSet<int> visited)
        {
            // Add returns false for an id already seen. With rows A→B and B→A, the walk yields A→B
            // and then B→A, and stops when it reaches A again.
            if (!visited.Add(parent.Id))
                yield break;

            // The walk is depth first: each row is yielded before the rows of its substitute
            // article.
            foreach (var row in Where(rl => rl.ArticleId == parent.Id).Load())
            {
                yield return row;

                foreach (var r in LoadNested(row.ArticleSubstitute, visited))
                    yield return r;
            }
        }
        
        private static IEnumerable<Substitute> LoadFromRevert(Article parent)
        {
            return LoadFromRevert(parent, new HashSet<int>());
        }

        private static IEnumerable<Substitute> LoadFromRevert(Article parent, HashSet<int> visited)
        {
            if (!visited.Add(parent.Id))
                yield break;

            // This walks backwards through two-way rows only, matching rows whose substitute is
            // the parent and recursing into their source article.
            foreach (var row in Where(rl => rl.IsDoubleSide && rl.ArticleSubstituteId == parent.Id).Load())
            {
                yield return row;
                
                foreach (var r in LoadFromRevert(row.Article, visited))
                    yield return r;
            }
        }
    }
}
