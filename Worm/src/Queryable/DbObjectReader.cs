/*
 * Wraps an open data reader so that rows are turned into T one at a time, through the mapper, as
 * the caller enumerates. The single Enumerator is handed out by the first GetEnumerator call and
 * the field is then cleared, so a second call throws. Dispose on this object reaches the reader
 * only while the enumerator has not been handed out. After that, disposing the enumerator is what
 * disposes the reader.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using Worm.Queryable;

namespace Worm.Queryable
{
	/// <summary>
	/// Lazy loading DbReader.
	/// </summary>
	public sealed class DbObjectReader<T> : IEnumerable<T>, System.IDisposable
	{
		private Enumerator _enumerator;
		private Expression _localExpression;

		internal DbObjectReader(DbDataReader reader, IMapper<T> mapper, Expression localExpression = null)
		{
			_localExpression = localExpression;
			_enumerator = new Enumerator(reader, mapper);
		}

		public IEnumerator<T> GetEnumerator()
		{
			var enumer = _enumerator;
			if (enumer == null)
			{
				throw new System.InvalidOperationException("Cannot enumerate more than once");
			}
			// Clearing the field makes the sequence one-shot, since a data reader only moves
			// forward. It also means Dispose above no longer touches the enumerator that was
			// handed out.
			_enumerator = null;
			return enumer;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Dispose()
		{
			_enumerator?.Dispose();
		}

		private sealed class Enumerator : IEnumerator<T>
		{
			private readonly DbDataReader _reader;
			private readonly DbEnumerator _enumer;
			private readonly IMapper<T> _mapper;

			internal Enumerator(DbDataReader reader, IMapper<T> mapper)
			{
				_reader = reader;
				// Passing true asks DbEnumerator to close the reader once it runs out of rows.
				_enumer = new DbEnumerator(_reader, true);
				_mapper = mapper;
			}

			object IEnumerator.Current => Current;

			/// <summary>
			/// Mapping runs again each time Current is read. It is not cached per row.
			/// </summary>
			public T Current => _mapper.Map((IDataRecord)_enumer.Current);

			public bool MoveNext()
			{
				// Checking IsClosed first stops MoveNext from calling into a reader that was
				// already closed.
				return !_reader.IsClosed && _enumer.MoveNext();
			}

			public void Reset()
			{
				_enumer.Reset();
			}

			public void Dispose()
			{
				_reader.Dispose();
			}
		}
	}
}
