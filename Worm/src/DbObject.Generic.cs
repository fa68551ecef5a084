/*
 * Typed base of the mapped classes: the static entry points of the type (its adapter, provider,
 * selectors and getters) and the typed parts of the row state that go through the adapter's
 * compiled member accessors, so they always use T itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Worm.Provider;

namespace Worm
{
    public abstract class DbObject<T> : DbObject where T : DbObject<T>, new()
    {
        private static TableAdapter<T> _adapter;

        /// <summary>
        /// The adapter of T, registered in Factory on first use; Factory finds it by reflection.
        /// </summary>
        public static TableAdapter<T> Adapter
        {
            get { return _adapter ?? (_adapter = Factory.GetTableAdapter<T>()); }
        }

        public static DbProvider Provider
        {
            get { return Adapter.Provider; }
            set { Adapter.Provider = value; }
        }

        public static IEqualityComparer<T> ReferenceEqualityComparer { get; } = new global::Worm.ReferenceEqualityComparer<T>();

        public override TableAdapter GetAdapter()
        {
            return Adapter;
        }

        #region Static getters and selectors

        public static T Get(int id)
        {
            if (id == ZeroId)
                return null;
            var dbObject = new T();
            return dbObject.LoadInternal(id, false) ? dbObject : null;
        }

        public static T Get(int? id)
        {
            return id.HasValue ? Get(id.Value) : null;
        }

        public static T Get(Expression<Func<T, bool>> predicate)
        {
            return Where(predicate).Get();
        }

        /// <summary>
        /// The stored object of the id, or a new one (as made by its constructor) when none.
        /// </summary>
        public static T GetOrCreate(int id)
        {
            var dbObject = new T();
            return dbObject.LoadInternal(id, false) ? dbObject : new T();
        }

        public static T GetOrCreate(int? id)
        {
            return id.HasValue ? GetOrCreate(id.Value) : new T();
        }

        public static T GetOrCreate(Expression<Func<T, bool>> predicate)
        {
            return Where(predicate).GetOrCreate();
        }

        /// <summary>
        /// A copy of the first cached object matching the predicate; null when none matches or
        /// the type keeps no cache.
        /// </summary>
        public static T GetCached(Func<T, bool> predicate)
        {
            return Adapter.Cache.GetObject(predicate)?.Clone();
        }

        public static T GetCached(int id)
        {
            return Adapter.Cache.GetObject(id)?.Clone();
        }

        public static T Create()
        {
            return new T();
        }

        public static DbObjectSelector<T> Where(Expression<Func<T, bool>> predicate)
        {
            return new DbObjectSelector<T>(Adapter).Where(predicate);
        }

        public static DbObjectSelector<T> All()
        {
            return new DbObjectSelector<T>(Adapter).All();
        }

        public static DbObjectSelector<T> None()
        {
            return new DbObjectSelector<T>(Adapter).None();
        }

        public static DbObjectSelector<T> WhereIn<TVal>(Expression<Func<T, TVal>> field, IEnumerable<TVal> values)
        {
            return new DbObjectSelector<T>(Adapter).WhereIn(field, values);
        }

        public static IQueryable<T> Query()
        {
            return new Worm.Queryable.Query<T>();
        }

        #endregion

        /// <summary>
        /// A new object with the mapped values (the id too) and the state of this one; members
        /// that are not mapped start as a new object has them.
        /// </summary>
        public T Clone()
        {
            var clone = new T();
            Adapter.CopyObject((T)this, clone);
            clone.CopyState(this);
            return clone;
        }

        internal override DbObject CloneObject()
        {
            return Clone();
        }

        /// <summary>
        /// A new object with the mapped values of this one (the id left zero); withInit makes it
        /// through the constructor, otherwise as a shallow copy of this one.
        /// </summary>
        public virtual object CloneAsNew(bool withInit)
        {
            var clone = withInit ? new T() : (T)ShallowCopy();
            Adapter.CopyObject((T)this, clone);
            clone.SetNew();
            return clone;
        }

        /// <summary>
        /// Writes the row; before that a null in a column that takes no NULL becomes the column's
        /// default value, and a text longer than its column is cut to the column's size.
        /// </summary>
        internal override void SaveToDb(Result result)
        {
            var self = (T)this;
            var adapter = Adapter;
            foreach (var field in adapter.WritableFields)
            {
                if (!field.IsGetable || !field.IsSetable)
                    continue;
                if (!field.IsNullable && field.GetValue(self) == null)
                    field.SetValue(self, TableAdapter.ToFieldType(field.DefaultValue, field.Type));
                if (field.Size > 0)
                    field.Truncate(self);
            }
            adapter.Provider.SaveDbObject(self, result);
        }

        internal override bool LoadFromDb()
        {
            var adapter = Adapter;
            if (!adapter.Provider.LoadDbObject((T)this))
                return false;
            adapter.ObjectCache.Loaded((T)this);
            return true;
        }

        internal override bool LoadFromCache()
        {
            var cached = Adapter.Cache.GetObject(Id);
            if (cached == null)
                return false;
            Adapter.CopyObject(cached, (T)this);
            SetLoaded();
            return true;
        }

        internal override void ClearFields()
        {
            var self = (T)this;
            foreach (var field in Adapter.ClearableFields)
                field.SetValue(self, TableAdapter.ToFieldType(field.DefaultValue, field.Type));
        }

        internal override void TakeSnapshot()
        {
            Snapshot = Adapter.GetValues((T)this);
        }

        internal override bool HasChangedFields()
        {
            var values = Adapter.GetValues((T)this);
            if (Snapshot == null || Snapshot.Length != values.Length)
                return true;
            for (int i = 0; i < values.Length; i++)
            {
                if (!ValuesEqual(Snapshot[i], values[i]))
                    return true;
            }
            return false;
        }
    }
}
