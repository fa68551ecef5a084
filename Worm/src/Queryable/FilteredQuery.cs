/*
 * Holds the three expressions that come from splitting a LINQ query: the untouched original, the
 * part sent to the database, and the part left for in-memory evaluation, which may be null.
 * ToString prints all three on separate lines.
 */
using System;
using System.Linq.Expressions;

namespace Worm.Queryable
{
	/// <summary>
	/// Result of QueryFilter.
	/// </summary>
	public sealed class FilteredQuery
	{
		public Expression OriginalExpression { get; set; }

		public Expression ServerExpression { get; }

		public Expression LocalExpression { get; }

		public FilteredQuery(Expression originalExpression, Expression serverExpression, Expression localExpression)
		{
			OriginalExpression = originalExpression;
			ServerExpression = serverExpression;
			LocalExpression = localExpression;
		}

		public override string ToString()
		{
			return
				$"Org: {OriginalExpression}{Environment.NewLine}Server: {ServerExpression}{Environment.NewLine}Local: {LocalExpression}";
		}
	}
}
