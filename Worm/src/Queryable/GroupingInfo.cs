/*
 * Carries a grouping's key selector lambda and the source query it groups.
 */
using System.Linq.Expressions;

namespace Worm.Queryable
{
	public sealed class GroupingInfo
	{
		public LambdaExpression Key { get; set; }

		public Expression Subquery { get; set; }
	}
}
