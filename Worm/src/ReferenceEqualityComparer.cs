/*
 * Compares objects purely by reference, whatever equality their types define.
 */
using System.Collections.Generic;
using System.CodeDom.Compiler;
namespace Worm
{
    public sealed class ReferenceEqualityComparer<T> : IEqualityComparer<T> where T : class, IDbObject
    {
        public bool Equals(T a, T b) => ReferenceEqualityComparer.Equals(a, b);
        public int GetHashCode(T obj) => ReferenceEqualityComparer.GetHashCode(obj);
    }

    public static class ReferenceEqualityComparer
    {
        public static bool Equals(IDbObject a, IDbObject b) => ReferenceEquals(a, b);

        public static int GetHashCode(IDbObject obj)
        {
            // RuntimeHelpers.GetHashCode ignores any overridden GetHashCode, so the hash agrees
            // with reference equality.
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }
}
