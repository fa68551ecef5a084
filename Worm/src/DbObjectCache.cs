/*
 * The object cache of one table, chosen by the type's [DbCache] attribute (no attribute, or
 * Factory.CreateCacheDisabled, gives a cache that holds nothing). By CacheMode:
 *   WriteThrough (Default) - the whole table is read on first use and read again once SecondsToLive
 *                            have passed; saves and deletes made here are written into it.
 *   Total                  - the whole table, kept for the whole run; saves and deletes written in.
 *   UntilModified          - the whole table, kept until any change of the table (here or remote).
 *   Remote                 - the whole table, read again after SecondsToLive or after any change.
 *   ByCount                - only objects loaded by id or saved here, at most Capacity of them, each
 *                            kept SecondsToLive.
 *   Runtime                - objects loaded by id or saved here, kept for the whole run.
 *   AdapterAssemblyCacheScheme - like ByCount.
 * TableFlags.Preload makes any mode read the whole table. Capacity bounds every mode (0 means no
 * bound). A change made on another workstation drops the object, and a whole-table cache is read
 * again after a remote insert or update. The cache keeps its own copies of the objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Worm
{
    internal sealed class DbObjectCache<T> : IDbObjectCache<T> where T : DbObject<T>, new()
    {
        private readonly TableAdapter<T> _adapter;
        private readonly CacheMode _mode;
        private readonly int _capacity;
        private readonly TimeSpan _timeToLive;
        private readonly bool _wholeTable;
        private readonly bool _clearOnChange;
        private readonly Dictionary<int, Entry> _items = new Dictionary<int, Entry>();
        private bool _complete;
        private DateTime _loadedAt;

        private struct Entry
        {
            public T Object;
            public DateTime Time;
        }

        private DbObjectCache(TableAdapter<T> adapter, CacheMode mode, int capacity, int secondsToLive)
        {
            _adapter = adapter;
            _mode = mode;
            _capacity = capacity > 0 ? capacity : int.MaxValue;
            bool expires = mode == CacheMode.WriteThrough || mode == CacheMode.Remote ||
                           mode == CacheMode.ByCount || mode == CacheMode.AdapterAssemblyCacheScheme;
            _timeToLive = expires && secondsToLive > 0 ? TimeSpan.FromSeconds(secondsToLive) : TimeSpan.Zero;
            _wholeTable = mode == CacheMode.WriteThrough || mode == CacheMode.Total ||
                          mode == CacheMode.UntilModified || mode == CacheMode.Remote ||
                          (mode != CacheMode.None && (adapter.Flags & TableFlags.Preload) != 0);
            _clearOnChange = mode == CacheMode.UntilModified || mode == CacheMode.Remote;
        }

        internal static DbObjectCache<T> Create(TableAdapter<T> adapter)
        {
            var attr = (DbCacheAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(DbCacheAttribute), true);
            if (attr == null || Factory.CreateCacheDisabled)
                return new DbObjectCache<T>(adapter, CacheMode.None, 0, 0);
            return new DbObjectCache<T>(adapter, attr.Mode, attr.Capacity, attr.SecondsToLive);
        }

        private bool IsActive => _mode != CacheMode.None;

        public T GetObject(int id)
        {
            if (!IsActive)
                return null;
            lock (_items)
            {
                EnsureLoaded();
                return _items.TryGetValue(id, out var entry) && IsAlive(id, entry) ? entry.Object : null;
            }
        }

        public T GetObject(Func<T, bool> predicate)
        {
            return GetObjects(predicate).FirstOrDefault();
        }

        public IEnumerable<T> GetObjects(Func<T, bool> predicate)
        {
            if (!IsActive)
                return Enumerable.Empty<T>();
            lock (_items)
            {
                EnsureLoaded();
                var now = DateTime.Now;
                if (!_wholeTable && _timeToLive > TimeSpan.Zero)
                {
                    foreach (var id in _items.Where(i => now - i.Value.Time > _timeToLive).Select(i => i.Key).ToArray())
                        _items.Remove(id);
                }
                return _items.Values.Select(e => e.Object).Where(o => predicate == null || predicate(o)).ToList();
            }
        }

        public void Clear()
        {
            lock (_items)
            {
                _items.Clear();
                _complete = false;
            }
        }

        public bool Remove(int id)
        {
            lock (_items)
                return _items.Remove(id);
        }

        /// <summary>
        /// Takes an object just read from the database by its id.
        /// </summary>
        internal void Loaded(T dbObject)
        {
            if (!IsActive || _clearOnChange)
                return;
            Put(dbObject);
        }

        internal void OnLocalChange(OperationType operation, T dbObject)
        {
            if (!IsActive)
                return;
            if (_clearOnChange)
                Clear();
            else if ((operation & OperationType.Delete) != 0)
                Remove(dbObject.Id);
            else if ((operation & OperationType.Save) != 0)
                Put(dbObject);
        }

        internal void OnRemoteChange(OperationType operation, int id)
        {
            if (!IsActive)
                return;
            if (_clearOnChange)
            {
                Clear();
                return;
            }
            lock (_items)
            {
                _items.Remove(id);
                if (_wholeTable && (operation & OperationType.Save) != 0)
                    _complete = false;
            }
        }

        private void Put(T dbObject)
        {
            if (dbObject.IsNew)
                return;
            lock (_items)
            {
                // A whole-table cache not read yet takes the object with the whole table.
                if (_wholeTable && !_complete)
                    return;
                if (!_items.ContainsKey(dbObject.Id) && _items.Count >= _capacity)
                    _items.Remove(_items.Keys.First());
                _items[dbObject.Id] = new Entry { Object = dbObject.Clone(), Time = DateTime.Now };
            }
        }

        private bool IsAlive(int id, Entry entry)
        {
            if (_wholeTable || _timeToLive == TimeSpan.Zero || DateTime.Now - entry.Time <= _timeToLive)
                return true;
            _items.Remove(id);
            return false;
        }

        private void EnsureLoaded()
        {
            if (!_wholeTable)
                return;
            var now = DateTime.Now;
            if (_complete && (_timeToLive == TimeSpan.Zero || now - _loadedAt <= _timeToLive))
                return;
            _items.Clear();
            var selector = _adapter.All();
            if (_capacity != int.MaxValue)
                selector.Top(_capacity);
            foreach (var dbObject in selector.AsEnumerable())
                _items[dbObject.Id] = new Entry { Object = dbObject, Time = now };
            _complete = true;
            _loadedAt = now;
        }
    }
}
