/*
 * Dictionary of named TypedValue parameters that generates sequential names and, for an unknown
 * key, returns values by position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Worm
{
	[Serializable]
	public sealed class DbParameters : Dictionary<string, TypedValue>
	{
		public int AccessCounter;

		public DbParameters()
		{}
		public DbParameters(IDictionary<string, TypedValue> dictionary) : base(dictionary)
		{}

		public new TypedValue this[string key]
		{
			get
			{
				TypedValue n;
				if (TryGetValue(key, out n))
					return n;

				// A missing key returns the entry at AccessCounter and advances it, so repeated
				// unknown lookups walk the entries in enumeration order; past the last entry
				// ElementAt throws.
				var element = this.ElementAt(AccessCounter++);
				return element.Value;
			}
		}
		public void Add(string name, Type type, object value)
		{
			Add(name, new TypedValue(type, value));
		}
		public void Add(FieldDef field, object value)
		{
			Add(field.DbName, field.Type, value);
		}

		public string AddAndGetName(object value, Type type)
		{
			// Names follow the current count: with three entries the next name is "p3".
			var parameterName = "p" + Count;
			Add(parameterName, type, value);
			return parameterName;
		}
		public IEnumerable<string> AddAndGetNames(IEnumerable values, Type type)
		{
			foreach (var value in values)
				yield return AddAndGetName(value, type);
		}
	}
}
