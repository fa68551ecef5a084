/*
 * A list of objects of one type, usually loaded by a selector, that can be saved, deleted or
 * loaded again as a whole.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Worm
{
    public class DbSet<T> : List<T>, IDbSet where T : DbObject<T>, new()
    {
        public DbSet()
        {
        }

        public DbSet(DbObjectSelector<T> selector)
        {
            Selector = selector;
        }

        public DbSet(IEnumerable<T> items) : base(items)
        {
        }

        public DbSet(IEnumerable<T> items, DbObjectSelector<T> selector) : base(items)
        {
            Selector = selector;
        }

        /// <summary>
        /// The selector the set was loaded by; null for a set filled by hand.
        /// </summary>
        public DbObjectSelector<T> Selector { get; }

        IDbObjectCommand IDbSet.Selector => Selector;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public TableAdapter GetAdapter()
        {
            return DbObject<T>.Adapter;
        }

        private readonly List<T> _removed = new List<T>();

        /// <summary>
        /// Takes the object of the same id out of the set; the next Save deletes it.
        /// </summary>
        public new bool Remove(T item)
        {
            var index = FindIndex(i => ReferenceEquals(i, item) || !item.IsNew && i.Id == item.Id);
            if (index < 0)
                return false;
            _removed.Add(this[index]);
            RemoveAt(index);
            return true;
        }

        public Result Save()
        {
            var result = new Result();
            foreach (var item in _removed.Where(i => !i.IsNew && !i.IsDeleted).ToArray())
                result.Append(item.Delete());
            _removed.Clear();
            foreach (var item in ToArray())
                result.Append(item.Save());
            return result;
        }

        /// <summary>
        /// Deletes every object of the set; the deleted ones leave the set.
        /// </summary>
        public Result Delete()
        {
            var result = new Result();
            foreach (var item in ToArray())
            {
                var deleted = item.Delete();
                result.Append(deleted);
                if (deleted.Succeed)
                    base.Remove(item);
            }
            OnCollectionReset();
            return result;
        }

        /// <summary>
        /// Loads the set again by its selector, or reloads each object of a set filled by hand.
        /// </summary>
        public void Reload()
        {
            if (Selector == null)
            {
                foreach (var item in ToArray())
                    item.Reload();
            }
            else
            {
                Clear();
                Selector.Adapter.Load(this, Selector);
            }
            OnCollectionReset();
        }

        public IDbObject CreateItem()
        {
            return new T();
        }

        public void Add(IDbObject dbObject)
        {
            base.Add((T)dbObject);
        }

        public bool? IsMatch(IDbObject dbObject)
        {
            return Selector?.IsMatch(dbObject);
        }

        public T Get(int id)
        {
            return Find(item => item.Id == id);
        }

        public T Get(Func<T, bool> predicate)
        {
            return this.FirstOrDefault(predicate);
        }

        /// <summary>
        /// The values of one mapped member (by member or column name) of all objects.
        /// </summary>
        public List<TVal> GetVector<TVal>(string fieldName)
        {
            var adapter = DbObject<T>.Adapter;
            var field = adapter.GetFieldDefByClrName(fieldName) ?? adapter.GetFieldDefByDbName(fieldName);
            if (field == null)
                throw new ArgumentException("Unknown field " + fieldName + " of " + typeof(T).Name, nameof(fieldName));
            return this.Select(item => TypeHelper.ChangeType<TVal>(field.GetValue(item))).ToList();
        }

        private void OnCollectionReset()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
        }
    }
}
