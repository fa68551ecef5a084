/*
 * Runs LINQ expressions against T's table by translating them to SQL with QueryTranslator.
 * Enumerating a query arrives at the non-generic Execute. There, a sequence-typed expression goes
 * to ExecuteReader for its element type. Any other type goes through the generic Execute, which
 * runs a scalar command when the provider supports the type and otherwise reads rows and takes the
 * first. Readers are opened with CloseConnection, so each connection stays open until its reader
 * is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Worm.Core;
using Worm.Queryable;

namespace Worm.Queryable
{
	public sealed class QueryProvider<T> : IQueryProvider
	{
		/// <summary>
		/// The adapter is fetched from Factory on every access.
		/// </summary>
		private static TableAdapter Adapter => Factory.GetTableAdapter(typeof(T));

		IQueryable IQueryProvider.CreateQuery(Expression expression)
		{
			var elementType = TypeSystem.GetElementType(expression.Type);
			try
			{
				return Query.CreateQuery(elementType, expression, this);
			}
			catch (TargetInvocationException tie)
			{
				// Activator wraps constructor exceptions in TargetInvocationException. Rethrowing
				// the inner exception gives callers the constructor's own exception type.
				throw tie.InnerException;
			}
		}

		public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
		{
			return new Query<TElement>(expression, this);
		}

		public TResult Execute<TResult>(Expression expression)
		{
			var query = TranslateQuery(expression);
			if (query.Adapter.Provider.IsTypeSupported(typeof(TResult)))
			{
				return ExecuteScalar<TResult>(query);
			}
			var results = ExecuteReader<TResult>(query);
			// Returns the first mapped row, or default when there are no rows. FirstOrDefault
			// disposes the enumerator, which disposes the reader and so closes the connection.
			return results.FirstOrDefault();
		}

		public object Execute(Expression expression)
		{
			var expressionType = expression.Type;
			var provider = this;
			if (typeof(IQueryable).IsAssignableFrom(expressionType))
			{
				// For example, an IQueryable<Order> expression goes to ExecuteReader<Order>.
				return provider.Execute(expressionType, provider.TranslateQuery(expression));
			}
			// The generic Execute<TResult> is found by reflection so that a type known only at
			// runtime can be used; an int-typed expression, for example, runs Execute<int>.
			var method = provider.GetType()
				.GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.First(m => m.Name == "Execute" && m.IsGenericMethod);
			return method.MakeGenericMethod(expressionType).Invoke(provider, new object[] { expression });
		}

		private object Execute(Type genericType, TranslatedQuery query)
		{
			// ExecuteReader is static, so the target passed to Invoke below is ignored.
			var execMethod = GetType().GetMethod("ExecuteReader", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Default, null, new[] { typeof(TranslatedQuery) }, null);
			var types = genericType.GetGenericArguments()[0];
			var genExecMethod = execMethod.MakeGenericMethod(types);
			var results = genExecMethod.Invoke(this, new object[] { query });
			return results;
		}

		public TranslatedQuery TranslateQuery(Expression expression)
		{
			var qt = new QueryTranslator(Adapter);
			return qt.Translate(expression);
		}

		internal static IEnumerable<TResult> ExecuteReader<TResult>([NotNull] TranslatedQuery query)
		{
			var provider = query.Adapter.Provider;
			var v = provider.GetConnection(null);
			// CloseConnection ties the connection's lifetime to the reader, which DbObjectReader
			// disposes together with its enumerator.
			var reader = provider.CreateCommand(v, query.Query, query.Parameters).ExecuteReader(CommandBehavior.SingleResult | CommandBehavior.CloseConnection);
			var mapper = Mapper.ChooseMapper<TResult>(query);
			var objectReader = new DbObjectReader<TResult>(reader, mapper, query.LocalExpression);
			if (query.LocalExpression != null)
			{
				return new ObjectReader<TResult>(objectReader, query.LocalExpression);
			}
			return objectReader;
		}

		internal static TVal ExecuteScalar<TVal>([NotNull] TranslatedQuery query)
		{
			var provider = Adapter.Provider;
			using (var v = provider.GetConnection(null))
			using (var cmd = provider.CreateCommand(v, query.Query, query.Parameters))
			{
				var val = cmd.ExecuteScalar();
				// Null or DBNull gives default; SUM over no rows, for example, returns 0 for int.
				// Convert.ChangeType adjusts the database type, turning a long 42 into an int 42.
				return val == null || Equals(val, DBNull.Value) ? default(TVal) : (TVal)Convert.ChangeType(val, typeof(TVal));
			}
		}
	}
}
