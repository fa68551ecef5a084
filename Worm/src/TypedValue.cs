using System;

namespace Worm
{
	/// <summary>
	/// Reprezentuje typ i wartość sparametryzowaną (DbParameter)
	/// </summary>
	public sealed class TypedValue
	{
		/// <summary>
		/// Typ wartości - pozwala na automatyczne uzyskanie DbType
		/// </summary>
		public readonly Type Type;
		/// <summary>
		/// Wartość jako obiekt
		/// </summary>
		public object Value;

		public TypedValue(Type type, object value)
		{
			Type = type;
			Value = value;
		}

		public override string ToString()
		{
			return $"{Value} [{Type.Name}]";
		}
	}
}
