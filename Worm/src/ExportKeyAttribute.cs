/*
 * Chooses which fields identify a record of a given type in a lookup: the names from the class's
 * ExportKey attributes, otherwise Guid for IGuidObject types and Shortcut for the rest. Names are
 * mapped to field definitions through the type's table adapter, names without a field are dropped,
 * and the array is cached per type in KeyFields. GetSelector turns those fields into one selector
 * with an equality clause for each, joined by AND.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Worm
{
	/// <summary>
	/// Domyślnie rekordy wyszukiwane są przy użyciu klucza "Guid" (dla klas IGuidObject), w przeciwnym razie przy użyciu klucza "Shortcut".
	/// Podanie atrybutu sprawi, że zostanie użyty podany klucz wyszukiwania.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ExportKeyAttribute : Attribute
	{
		private readonly string _keyName;
		private const string DefaultKey = "Shortcut";

		public ExportKeyAttribute(string keyName)
		{
			_keyName = keyName;
		}

		private static IEnumerable<FieldDef> GetKeyFields(Type typeOfDbo)
		{
			var adapter = GetTableAdapter(typeOfDbo);

			return GetKeyNames(typeOfDbo)
				.Select(key => adapter.GetFieldDefByClrName(key))
				.Where(fieldDef => fieldDef != null);
		}

		private static IEnumerable<string> GetKeyNames(Type typeOfDbo)
		{
			var keys = TypeHelper.GetAttributes<ExportKeyAttribute>(typeOfDbo).Select(a => a._keyName).ToArray();
			if (keys.Any())
			{
				foreach (var key in keys)
				{
					yield return key;
				}
			}
			else
			{
				// With no attribute, exactly one key name is yielded.
				if (typeof(IGuidObject).IsAssignableFrom(typeOfDbo))
					yield return "Guid";
				else
					yield return DefaultKey;
			}
		}

		/// <summary>
		/// Returns null when the type has no key fields; getValue supplies the value to match for
		/// each field.
		/// </summary>
		public static IDbObjectCommand GetSelector(Type typeOfDbo, Func<FieldDef, object> getValue)
		{
			IDbObjectCommand selector = null;
			foreach (var fieldDef in KeyFields.Get(typeOfDbo))
			{
				if (selector == null)
					selector = ((ISelectorFactory)fieldDef.Adapter).CreateSelector();
				
				selector = ((IDbObjectSelector)selector).Where(fieldDef, getValue(fieldDef));
			}
			return selector;
		}
		private static TableAdapter GetTableAdapter(Type typeOfDbo)
		{
			// The closed DbObject type for typeOfDbo is what Factory uses to find the adapter.
			var tableAdapter = typeof(DbObject<>).MakeGenericType(typeOfDbo);
			return Factory.GetTableAdapter(tableAdapter);
		}

		/// <summary>
		/// Each type's key fields are computed on the first request and then served from the cache.
		/// </summary>
		public static readonly ICache<Type, FieldDef[]> KeyFields = new Cache<Type, FieldDef[]>().LoadItem(type => GetKeyFields(type).ToArray());
	}
}
