/*
 * Treats two objects of the same runtime type as equal when every field listed by their adapter
 * holds an equal value.
 */
using System.Collections.Generic;
using System.Linq;

namespace Worm
{
    public sealed class FieldsValueEqualityComparer<T> : IEqualityComparer<T> where T : class, IDbObject
    {
        /// <summary>
        /// Equality requires that the all properties in both objects are equal for their values. The only exception id the instance are the same as well.
        /// </summary>
        public bool Equals(T x, T y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x is null || y is null)
                return false;
            if (x.GetType() != y.GetType())
                return false;

            // The static object.Equals is used for each field, so two nulls match and boxed values
            // compare by value.
            return x.GetAdapter().Fields.All(f => Equals(f.GetValue(x), f.GetValue(y)));
        }

        public int GetHashCode(T obj)
        {
            var adapter = obj.GetAdapter();
            // The hash mixes the runtime type with every field value, so changing a field changes
            // the hash; an object must not be changed while it sits in a hashed set.
            var hashCode = obj.GetType().GetHashCode();
            foreach (var field in adapter.Fields)
            {
                hashCode *= 397;
                hashCode ^= field.GetValue(obj)?.GetHashCode() ?? 0;
            }
            return hashCode;
        }
    }
}
