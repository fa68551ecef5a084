/*
 * Turns one data record into a value of the requested result type. ChooseMapper tests the type in
 * order: an IGrouping, a scalar the provider supports, a table object, an anonymous type, and
 * otherwise a projection built over a group. The grouping mappers read a Key column and attach a
 * deferred subquery for the group's items. DBNull becomes null wherever a value passes through
 * ChangeType or AnonymousMapper.
 */
using System;
using System.Data;
using System.Linq;
using Worm.Queryable;

namespace Worm.Queryable
{
	internal static class Mapper
	{
		internal static IMapper<TResult> ChooseMapper<TResult>(TranslatedQuery query)
		{
			var igrouping = typeof(TResult);
			// Tested first, so grouping types never reach the scalar or object checks.
			if (igrouping.IsGenericType && igrouping.GetGenericTypeDefinition() == typeof(IGrouping<,>))
			{
				return new GroupingMapper<TResult>(query);
			}

			var resultType = typeof(TResult);
			if (query.Adapter.Provider.IsTypeSupported(resultType))
			{
				return new ValueMapper<TResult>();
			}
			if (TypeHelper.IsDbObject(resultType))
			{
				return new DbObjectMapper<TResult>(query.Adapter);
			}
			if (TypeHelper.IsAnonymous(resultType))
			{
				return new AnonymousMapper<TResult>();
			}
			// Any remaining type is built by passing a group to the query's LambdaNew.
			return new Grouping2Mapper<TResult>(query);
		}

		public static object ChangeType(object value, Type keyType)
		{
			// Only DBNull is translated, to null. Every other value passes through as read.
			return Equals(value, DBNull.Value) ? null : value;
		}
	}

	internal sealed class Grouping2Mapper<T> : IMapper<T>
	{
		private readonly TranslatedQuery _query;

		private Delegate _new;

		public Grouping2Mapper(TranslatedQuery query)
		{
			_query = query ?? throw new ArgumentNullException(nameof(query));
		}

		private Delegate New
		{
			// Compiled on first use and reused for later rows.
			get { return _new ?? (_new = _query.LambdaNew.Compile()); }
		}

		public T Map(IDataRecord record)
		{
			// LambdaNew's first parameter is typed as the IGrouping, and its first generic
			// argument is the key type.
			var type = _query.LambdaNew.Parameters[0].Type;
			var keyType = type.GetGenericArguments()[0];
			var key = Mapper.ChangeType(record["Key"], keyType);
			_ = record["Count"];
			var items = GroupingHelper.CreateSubQuery(type, key, _query.Grouping);
			var group = GroupingHelper.CreateGrouping(type, key, items);
			// DynamicInvoke passes the grouping as the lambda's single argument and returns the
			// projected object.
			return (T)New.DynamicInvoke(group);
		}
	}

	internal sealed class GroupingMapper<T> : IMapper<T>
	{
		private readonly TranslatedQuery _query;

		public GroupingMapper(TranslatedQuery query)
		{
			_query = query ?? throw new ArgumentNullException(nameof(query));
		}

		public T Map(IDataRecord record)
		{
			var keyType = typeof(T).GetGenericArguments()[0];
			var key = Mapper.ChangeType(record["Key"], keyType);
			var items = GroupingHelper.CreateSubQuery(typeof(T), key, _query.Grouping);
			return (T)GroupingHelper.CreateGrouping(typeof(T), key, items);
		}
	}

	internal sealed class ValueMapper<T> : IMapper<T>
	{
		public T Map(IDataRecord record)
		{
			// Only the first column of the record is used.
			return (T)Mapper.ChangeType(record[0], typeof(T));
		}
	}

	internal sealed class AnonymousMapper<T> : IMapper<T>
	{
		public T Map(IDataRecord record)
		{
			var values = GetValues(record).ToArray();
			// Column values are passed by position to the anonymous type's constructor. Column
			// order must therefore match parameter order; for example, new { Id, Name } needs Id
			// first and then Name.
			return (T)Activator.CreateInstance(typeof(T), values);
		}

		private static System.Collections.Generic.IEnumerable<object> GetValues(IDataRecord record)
		{
			for (var i = 0; i < record.FieldCount; i++)
			{
				var value = record[i];
				yield return Equals(value, DBNull.Value) ? null : value;
			}
		}
	}

	internal sealed class DbObjectMapper<T> : IMapper<T>
	{
		private readonly TableAdapter _adapter;

		internal DbObjectMapper(TableAdapter adapter)
		{
			_adapter = adapter;
		}

		public T Map(IDataRecord record)
		{
			// The adapter creates the instance, and SetFieldsUnordered then fills its fields from
			// the record.
			var result = (T)(object)_adapter.CreateObject();
			_adapter.SetFieldsUnordered(result, record);
			return result;
		}
	}
}
