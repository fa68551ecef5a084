/*
 * Wraps a value together with a flag saying whether it is null, so a null takes part in equality
 * and hashing like any other value.
 */
using System;

namespace Worm
{
	public struct NullObject<T> : IEquatable<NullObject<T>>
	{
		private NullObject(T item, bool isNull) : this()
		{
			IsNull = isNull;
			Item = item;
		}

		/// <summary>
		/// IsNull is fixed at construction: it is true for a null reference and never true for a
		/// non-nullable value type such as 0.
		/// </summary>
		public NullObject(T item) : this(item, item == null)
		{ }

		public static NullObject<T> Null()
		{
			return new NullObject<T>(default(T));
		}
		
		public T Item { get; }

		public bool IsNull { get; }
        
		public bool Equals(NullObject<T> other)
		{
			if (IsNull)
				return other.IsNull;

			// Two nulls are equal and a null never equals a non-null; otherwise the items' own
			// Equals decides.
			return !other.IsNull && Item.Equals(other.Item);
		}

		public static implicit operator T(NullObject<T> nullObject)
		{
			return nullObject.Item;
		}

		public static implicit operator NullObject<T>(T item)
		{
			return new NullObject<T>(item);
		}

		public static bool operator == (NullObject<T> left, NullObject<T> right)
		{
			return left.Equals(right);
		}

		public static bool operator != (NullObject<T> left, NullObject<T> right)
		{
			return !left.Equals(right);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is NullObject<T>))
				return false;

			return Equals((NullObject<T>)obj);
		}

		public override int GetHashCode()
		{
			// Every null wrapper hashes to 0, which agrees with all nulls comparing equal.
			return IsNull ? 0 : Item.GetHashCode();
		}

		public override string ToString()
		{
			return Item == null ? "NULL" : Item.ToString();
		}
	}
}
