using System;
using System.Collections.Generic;

namespace Worm
{
    /// <summary>
    /// The objects of one table kept in memory (see DbCacheAttribute).
    /// </summary>
    public interface IDbObjectCache
    {
        void Clear();

        bool Remove(int id);
    }

    public interface IDbObjectCache<T> : IDbObjectCache
    {
        T GetObject(int id);

        /// <summary>
        /// The first cached object matching the predicate (any when null); null when none.
        /// </summary>
        T GetObject(Func<T, bool> predicate);

        IEnumerable<T> GetObjects(Func<T, bool> predicate);
    }
}
