/*
 * Maps article kinds, stored as flat dictionary entries of one feature category. After SetFeature,
 * article queries read each article's kind id through a SQL function. SetFeature loads the shared
 * feature definition, rewrites the KindId column select and recreates that function, and LoadAll
 * depends on that definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Worm;

namespace Hydra.Enova
{
    public class ArticleKind : DictionaryBase<ArticleKind>
    {
        private const string KindIdSelect =
            "(SELECT {1} FROM dbo.LoadKindIds('{0}') AS K WHERE K.Parent = Towary.ID)";

        private static EnovaFeatureDef _kindFDef;
        private static string FKind => $"F.{_kindFDef?.Shortcut}";

        /// <summary>
        /// Skrót rodzaju
        /// </summary>
        public string Shortcut => Value;

        public static IEnumerable<ArticleKind> LoadAll()
        {
            // Without a definition there is no category to query.
            if (_kindFDef == null)
                return Enumerable.Empty<ArticleKind>();
            return Where(d => d.Category == FKind).Load();
        }

        public static void SetFeature(string name)
        {
            _kindFDef = EnovaFeatureDef.GetDef(name, "Towary");
            if (_kindFDef == null)
                return;

            // The Id is wrapped in BigToInt for MySqlProvider and used as is otherwise.
            Article.Adapter.GetFieldDefByClrName("KindId").SelectText = string.Format(KindIdSelect, _kindFDef.Shortcut, Provider.GetType().Name == "MySqlProvider" ? "BigToInt(Id)" : "Id");
            CreateSqlFunction();
        }

        private static void CreateSqlFunction()
        {
            var sqlOperations = new System.Text.StringBuilder();
            // There is no recursion here: an entry matches when the feature's Data equals its
            // Value exactly and the feature Name equals the requested name.
            sqlOperations.Append($"CREATE FUNCTION [dbo].[LoadKindIds] (" +
                        "@featName varchar(30) ) " + Environment.NewLine +
                        "RETURNS TABLE AS RETURN ( " + Environment.NewLine +
                        "SELECT D.ID, F.Parent FROM Dictionary D " +
                        " JOIN Features F ON F.[Data] = D.[Value] AND F.ParentType = 'Towary' AND F.Name = @featName AND D.Category = ('F.' + @featName) )");

            var result = new Result();
            Factory.Provider.ExecuteBatch(new List<string>
            {
                "IF EXISTS (SELECT * FROM sysobjects WHERE name = 'LoadKindIds' " +
                "AND xtype IN ('FN', 'IF', 'TF')) DROP FUNCTION LoadKindIds", sqlOperations.ToString()
            }, result, false);
        }
    }
}
