using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using Worm.Queryable;

namespace Worm.Queryable
{
	/// <summary>
	/// Lazy loading DbReader with local expression to execute on IEnumerable.
	/// </summary>
	public sealed class ObjectReader<T> : IEnumerable<T>
	{
		public ObjectReader(DbObjectReader<T> dbObjectReader, Expression localExpression)
		{
		}

		public IEnumerator<T> GetEnumerator()
		{
			return null;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
