/*
 * Compares database objects by identity. Unsaved ones (IsNew) equal only themselves, and stored
 * ones equal any object of the exact same runtime type with the same Id.
 */
using System.Collections.Generic;
using System.CodeDom.Compiler;
namespace Worm
{
    /// <summary>
    /// Two objects is equal but in one condition: its ids are zero. Then equality accord to references equality definition.
    /// </summary>
    public sealed class IdEqualityComparer<T> : IEqualityComparer<T> where T : class, IDbObject
    {
        public bool Equals(T a, T b) => IdEqualityComparer.Equals(a, b);
        public int GetHashCode(T obj) => IdEqualityComparer.GetHashCode(obj);
    }

    public static class IdEqualityComparer
    {
        public static bool Equals(IDbObject a, IDbObject b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            if (a.IsNew || b.IsNew)
                return ReferenceEquals(a, b);
            return a.Id == b.Id && a.GetType() == b.GetType();
        }

        public static int GetHashCode(IDbObject obj)
        {
            // The hash follows the same split, so if IsNew changes while the object is in a hashed
            // set, its hash changes and lookups no longer find it.
            if (obj.IsNew)
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            return obj.GetType().GetHashCode() ^ obj.Id.GetHashCode();
        }
    }
}
