/*
 * Carries a type's cache settings (a cache mode, an item capacity and a lifetime in seconds) for
 * the library to read internally.
 */
using System;

namespace Worm
{
    public sealed class DbCacheAttribute : Attribute
    {
        internal readonly CacheMode Mode;

        internal readonly int Capacity;

        internal readonly int SecondsToLive;

        public const int DefaultCapacity = 100000;
        /// <summary>
        /// 30 minutes, i.e. 1800 seconds.
        /// </summary>
        public const int DefaultSecondsToLive = 30 * 60;

        /// <summary>
        /// Uses WriteThrough mode.
        /// </summary>
        public DbCacheAttribute(
                int capacity = DefaultCapacity,
                int secondsToLive = DefaultSecondsToLive) 
            : this(CacheMode.WriteThrough, capacity, secondsToLive)
        {
        }

        public DbCacheAttribute(CacheMode mode,
            int capacity = DefaultCapacity,
            int secondsToLive = DefaultSecondsToLive)
        {
            Mode = mode;

            // Zero or negative arguments leave the field at 0, not at the default; for example,
            // capacity -1 gives Capacity 0.
            if(capacity>0)
                Capacity = capacity;
            
            if(secondsToLive>0)
                SecondsToLive = secondsToLive;
        }
    }
}
