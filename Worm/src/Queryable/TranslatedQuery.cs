/*
 * Holds what the translator produced for one LINQ query: the SQL text, its parameters and table
 * adapter, plus what the mappers need later. That includes grouping info for per-group subqueries,
 * a projection lambda over groups, and any expression left to run locally. ToString can inline
 * parameter values for display.
 */
using System.Linq.Expressions;
using System.Text;
using Worm.Provider;

namespace Worm.Queryable
{
	/// <summary>
	/// Linq Query translated to sql query.
	/// </summary>
	public sealed class TranslatedQuery
	{
		public readonly TableAdapter Adapter;
		public readonly string Query;
		public readonly DbParameters Parameters;
		public readonly GroupingInfo Grouping;
		public readonly LambdaExpression LambdaNew;
		public readonly Expression LocalExpression;

		public TranslatedQuery(TableAdapter adapter, string query, DbParameters parameters = null, GroupingInfo grouping = null, LambdaExpression lambdaNew = null, Expression localExpression = null)
		{
			Adapter = adapter;
			Query = query;
			Parameters = parameters;
			Grouping = grouping;
			LambdaNew = lambdaNew;
			LocalExpression = localExpression;
		}

		public override string ToString()
		{
			// Without a provider, the SQL is returned with its parameter placeholders unchanged.
			return ToString(null);
		}

		public string ToString(DbProvider provider)
		{
			var sb = new StringBuilder(Query);
			if (provider != null && Parameters != null)
			{
				foreach (var kvp in Parameters)
				{
					// Each parameter's placeholder name is replaced, as plain text, by the
					// provider's formatted value.
					sb.Replace(provider.ParameterName(kvp.Key), provider.FormatValue(kvp.Value.Value));
				}
			}
			return sb.ToString();
		}
	}
}
