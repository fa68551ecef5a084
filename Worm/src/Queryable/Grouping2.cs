/*
 * Builds IGrouping results for grouped queries. Grouping pairs a key with any sequence.
 * GroupingHelper creates a Grouping with type arguments known only at runtime, using reflection.
 * The items of a group are a deferred query: the grouped source filtered by a Where that compares
 * the key member to the key value. The rows of a group are therefore fetched by a separate query
 * when that group is enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Worm.Queryable
{
	/// <summary>
	/// Grouping for query results.
	/// </summary>
	public sealed class Grouping<TKey, TElem> : IGrouping<TKey, TElem>
	{
		private readonly IEnumerable<TElem> _items;

		public Grouping(TKey key, IEnumerable<TElem> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}

			Key = key;
			_items = items;
		}

		public IEnumerator<TElem> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public TKey Key { get; }
	}

	internal static class GroupingHelper
	{
		internal static object CreateGrouping(Type igrouping, object key, IEnumerable items)
		{
			var ga = igrouping.GetGenericArguments();
			// The type arguments are copied from the IGrouping type, so IGrouping<int, Order>
			// gives Grouping<int, Order>. The key and items must fit the constructor, or Activator
			// throws.
			return Activator.CreateInstance(typeof(Grouping<,>).MakeGenericType(ga), key, items);
		}

		internal static IQueryable CreateSubQuery(Type igrouping, object key, GroupingInfo groupInfo)
		{
			var elemType = igrouping.GetGenericArguments()[1];
			var expr = AppendWhereKey(igrouping, groupInfo, key);
			// A null provider lets Query<T> create a fresh QueryProvider for the element type.
			return Query.CreateQuery(elemType, expr, null);
		}

		private static Expression AppendWhereKey(Type igrouping, GroupingInfo groupInfo, object key)
		{
			var elemType = igrouping.GetGenericArguments()[1];
			var whereMethod = GetWhereMethod(elemType);
			var parameter = Expression.Parameter(elemType, "p");
			// The grouping key lambda must be a plain member access, such as p => p.CustomerId.
			// Any other body makes this cast throw.
			var memberExpression = (MemberExpression)groupInfo.Key.Body;
			var type = memberExpression.Type;
			var member = memberExpression.Member.Name;
			// Builds p => p.Member == (Type)key. The Convert is needed because the key arrives
			// boxed as object; for example, a boxed int 5 becomes Convert(5, Int32) so that both
			// sides of Equal have the same type.
			var filter = Expression.Lambda(Expression.Equal(Expression.PropertyOrField(parameter, member), Expression.Convert(Expression.Constant(key), type)), parameter);
			return Expression.Call(whereMethod, groupInfo.Subquery, filter);
		}

		private static MethodInfo GetWhereMethod(Type elemType)
		{
			// Picks Queryable.Where(IQueryable<T>, Expression<Func<T, bool>>). The Func<T, bool>
			// check rules out the indexed Func<T, int, bool> overload. Single throws unless
			// exactly one method matches.
			return typeof(System.Linq.Queryable).GetMethods()
				.Where(x => x.Name == "Where")
				.Select(x => new { M = x, P = x.GetParameters() })
				.Where(x => x.P.Length == 2 && x.P[0].ParameterType.IsGenericType && x.P[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) && x.P[1].ParameterType.IsGenericType && x.P[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
				.Select(x => new { x.M, A = x.P[1].ParameterType.GetGenericArguments() })
				.Where(x => x.A[0].IsGenericType && x.A[0].GetGenericTypeDefinition() == typeof(Func<,>))
				.Select(x => new { x.M, A = x.A[0].GetGenericArguments() })
				.Where(x => x.A[0].IsGenericParameter && x.A[1] == typeof(bool))
				.Select(x => x.M).Single()
				.MakeGenericMethod(elemType);
		}
	}
}
