/*
 * Models a tree of article catalogs stored as dictionary entries of one feature category, topped
 * by a root object built in code rather than loaded. SetFeature must run first: it loads the
 * feature definition shared by every instance, points the article's CatalogId column at a subquery
 * and recreates the SQL function that subquery calls. Children are loaded and parents walked on
 * demand, and paths and id lists are computed once per instance and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Hydra.Core;
using Worm;

namespace Hydra.Enova
{
    public class ArticleCatalog : DictionaryBase<ArticleCatalog>, IArticleCatalog
    {
        /// <summary>
        /// {0} takes the feature shortcut and {1} the selected column; the WHERE ties each function
        /// row to the outer Towary row.
        /// </summary>
        private const string CatalogIdSelect =
            "(SELECT {1} FROM dbo.LoadCatlogIds('{0}') AS C WHERE C.Parent = Towary.ID)";

        private static EnovaFeatureDef _catalogFDef;

        /// <summary>
        /// Until SetFeature finds a definition, the interpolated null makes this just "F.".
        /// </summary>
        private static string FCategory => $"F.{_catalogFDef?.Shortcut}";

        private string _shortcut;
        
        private IList<ArticleCatalog> _children;

        private string _path;

        private IEnumerable<int> _flattenedParentsIds;

        private IEnumerable<int> _flattenedChildrenIds;

        public bool IsRoot { get; set; }

        public string Shortcut
        {
            // When nothing was assigned, trailing backslashes are trimmed from Path and the last
            // piece Lines returns is kept. The feature shortcut is used only if that gives null.
            get { return _shortcut ?? (_shortcut = Path?.TrimEnd('\\').Lines("\\").LastOrDefault() ?? _catalogFDef?.Shortcut); }
            set { _shortcut = value; }
        }

        /// <summary>
        /// The root has no row of its own, so it takes the feature definition's Id, or 0 when no
        /// feature is set.
        /// </summary>
        public override int Id => !IsRoot ? base.Id : _catalogFDef?.Id ?? 0;

        public override IList<ArticleCatalog> Children
        {
            get
            {
                // The root's children are the category's entries with no Parent, and other nodes'
                // children are entries whose ParentId is their Id. The list is cached after the
                // first load.
                return _children ?? (_children = IsRoot
                           ? Where(d => d.Parent == null && d.Category == FCategory)
                               .Load()
                           : Where(d => d.ParentId == Id)
                               .Load());
            }
            set { _children = value; }
        }

        public override ArticleCatalog Parent
        {
            get
            {
                // Top-level entries report the shared root as parent, joining stored entries and
                // root into one tree.
                if (!IsRoot && !ParentId.HasValue)
                    return CatalogRoot;
                return !IsRoot ? base.Parent : null;
            }
        }

        public IEnumerable<IArticleCatalog> FlattenedParents
        {
            get
            {
                var catalog = this;
                while (catalog != null)
                {
                    yield return catalog;
                    if (catalog.Id == 0) break;
                    catalog = catalog.Parent;
                }
            }
        }

        IEnumerable<IArticleCatalog> Hydra.Core.IArticleCatalog.Children => Children;

        public IEnumerable<ArticleCatalog> FlattenedChildren
        {
            get
            {
                // Depth-first pre-order: a node comes before its subtree.
                yield return this;
                foreach (var child in Children.SelectMany(child => child.FlattenedChildren))
                    yield return child;
            }
        }

        /// <summary>
        /// The chain is reversed so the root comes first, with a backslash before each level and
        /// one at the end. Example: root shortcut KAT, parent A, this B gives \KAT\A\B\.
        /// </summary>
        public string Path => _path ?? (_path = FlattenedParents.Cast<ArticleCatalog>()
            .Reverse()
            .Aggregate(new StringBuilder(), (sb, c) =>
                sb.Append($@"\{(c.IsRoot ? _catalogFDef.Shortcut : c.Value)}"), sb => sb.Append('\\').ToString()));


        public IEnumerable<int> FlattenedParentsIds => _flattenedParentsIds ?? (_flattenedParentsIds = FlattenedParents.Cast<ArticleCatalog>().Select(c => c.Id).ToArray());

        public IEnumerable<int> FlattenedChildrenIds => _flattenedChildrenIds ?? (_flattenedChildrenIds = FlattenedChildren.Select(c => c.Id).ToArray());

        public bool IsFlattenedChildOf(ArticleCatalog parent)
        {
            // FlattenedParentsIds includes this node's own Id, so a catalog counts as its own
            // flattened child; the same holds for IsFlattenedParentOf.
            return FlattenedParentsIds.Contains(parent.Id);
        }

        public bool IsFlattenedParentOf(ArticleCatalog child)
        {
            return FlattenedChildrenIds.Contains(child.Id);
        }

        public static void SetFeature(string name)
        {
            _catalogFDef = EnovaFeatureDef.GetDef(name, "Towary");
            if (_catalogFDef == null)
                return;

            // The Id is wrapped in BigToInt for MySqlProvider and used as is otherwise. The text
            // names dbo.LoadCatlogIds, which is created next.
            Article.Adapter.GetFieldDefByClrName("CatalogId").SelectText = string.Format(CatalogIdSelect, _catalogFDef.Shortcut, Provider.GetType().Name == "MySqlProvider" ? "BigToInt(Id)" : "Id");
            CreateSqlFunction();
        }

        private static void CreateSqlFunction()
        {
            var sqlOperations = new StringBuilder();
            // The recursive CTE starts from every category entry and climbs parents, prefixing
            // each Value, until a top-level row. The result pairs each entry ID with its full
            // path, and the left join maps that path, wrapped in backslashes, to the article
            // (F.Parent).
            sqlOperations.Append($"CREATE FUNCTION [dbo].[LoadCatlogIds] (" +
                        "\t\t@featName varchar(30) ) " + Environment.NewLine +
                        "RETURNS TABLE AS RETURN ( " + Environment.NewLine +
                        "WITH Catalogs AS(SELECT CAST([Value] AS varchar(1000))[Value], Parent, Id from Dictionary D WHERE D.Category = ('F.' + @featName) " + Environment.NewLine +
                        "UNION ALL " + Environment.NewLine +
                        "SELECT CAST((D2.[Value] + '\\' + D1.[Value])  as varchar(1000)) [Value], D2.Parent, D1.ID FROM Catalogs AS D1 " + Environment.NewLine +
                        $"INNER JOIN Dictionary D2 ON D2.Id = D1.Parent )" + Environment.NewLine +
                        "SELECT F.Parent, C.ID FROM Catalogs C " +
                        "  LEFT JOIN Features F ON F.ParentType = 'Towary' AND F.[Data] = ('\\' + C.[Value] + '\\') " +
                        "\tWHERE C.Parent IS NULL \t) ");

            var result = new Result();
            // The existing function is dropped first, so repeated SetFeature calls recreate it.
            Factory.Provider.ExecuteBatch(new List<string>
            {
                "IF EXISTS (SELECT * FROM sysobjects WHERE name = 'LoadCatlogIds' " +
                "AND xtype IN ('FN', 'IF', 'TF')) DROP FUNCTION LoadCatlogIds", sqlOperations.ToString()
            }, result, false);
        }

        /// <summary>
        /// Pobiera istniejący katalog o podanym skrócie
        /// </summary>
        /// <param name="shortcut">Skrót katalogu</param>
        /// <returns>Istniejący katalog</returns>
        public static ArticleCatalog GetOrCreate(string shortcut)
        {
            // The match is on Value alone, so same-named entries under different parents all
            // satisfy the predicate.
            return Get<ArticleCatalog>(c => c.Category == FCategory && c.Value == shortcut);
        }

        /// <summary>
        /// Korzeń dla wszystkich katalogów pierwszego poziomu
        /// </summary>
        public static ArticleCatalog CatalogRoot = new ArticleCatalog { Shortcut = _catalogFDef?.Shortcut, IsRoot = true };
    }
}
