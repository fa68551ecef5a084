/*
 * Implements IQueryable by holding an expression and a provider. Enumerating passes the expression
 * to the provider's Execute and enumerates the sequence that comes back. The non-generic base
 * creates a Query<T> through reflection when the element type is only known at runtime.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using Worm.Queryable;

namespace Worm.Queryable
{
    public abstract class Query
    {
        internal static IQueryable CreateQuery(Type elementType, Expression expression, IQueryProvider provider)
        {
            return (IQueryable)Activator.CreateInstance(typeof(Query<>).MakeGenericType(elementType), expression, provider);
        }
    }

    public sealed class Query<T> : Query, IOrderedQueryable<T>
    {
        public Query(Expression expression = null, IQueryProvider provider = null)
        {
            // Without a provider, a new QueryProvider<T> is made, which ties a root query to T's
            // table adapter.
            Provider = provider ?? new QueryProvider<T>();
            // A root query's expression is a constant holding the query itself.
            Expression = expression ?? Expression.Constant(this);
        }

        public IQueryProvider Provider { get; }

        public Expression Expression { get; }

        public Type ElementType => typeof(T);

        public IEnumerator<T> GetEnumerator()
        {
            // The provider must return an IEnumerable<T> here, or the cast throws.
            return ((IEnumerable<T>)Provider.Execute(Expression)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }
}
