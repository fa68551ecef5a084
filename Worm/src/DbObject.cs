/*
 * Base of every object mapped to a table row. It keeps the row's state: new while Id is ZeroId,
 * deleted after Delete, and changed when a mapped member differs from the snapshot taken at the
 * last load or save. Save and Delete run the hooks around the write: OnBeforeSave/OnBeforeDelete
 * may add errors to the Result, which stops the operation; OnAfterSave/OnAfterDelete run after the
 * write, and their errors roll it back when the provider uses transactions (unless the caller
 * has a transaction open, which then decides). A read-only table
 * refuses every write. The SQL itself is done by the provider (SaveDbObject, LoadDbObject,
 * DeleteDbObject); the adapter raises ObjectChanging/ObjectChanged and keeps its cache current.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using Worm.Resource;

namespace Worm
{
    public abstract class DbObject : IDbObject, INotifyPropertyChanged, ICloneable, IEquatable<IDbObject>
    {
        public const int ZeroId = 0;

        public static readonly int? NullId = null;

        /// <summary>
        /// Values of the adapter's Fields at the last load or save; null until then.
        /// </summary>
        internal object[] Snapshot;

        private bool _isDeleted;

        protected DbObject()
        {
            OnConstruct();
        }

        [DbField("Id", FieldFlags.Identity)]
        public virtual int Id { get; set; }

        public bool IsNew => Id == ZeroId;

        public bool IsDeleted => _isDeleted;

        /// <summary>
        /// True for an object never loaded nor saved, otherwise when a mapped member differs from
        /// its value at the last load or save.
        /// </summary>
        public bool IsChanged => IsNew || Snapshot == null || HasChangedFields();

        public virtual bool IsCreatable => true;

        public virtual bool IsReadable => true;

        public virtual bool IsUpdatable => true;

        public virtual bool IsDeletable => true;

        public abstract TableAdapter GetAdapter();

        #region Hooks

        protected virtual void OnConstruct()
        {
        }

        protected virtual void OnBeforeSave(Result result)
        {
        }

        protected virtual void OnAfterSave(Result result)
        {
        }

        protected virtual void OnBeforeDelete(Result result)
        {
        }

        protected virtual void OnAfterDelete(Result result)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Save, delete, load

        public virtual Result Save()
        {
            var result = new Result();
            var adapter = GetAdapter();
            if (adapter.IsReadOnly)
                return result.AddError(string.Format(Strings.TableIsReadOnly, adapter.TableName));
            if (IsNew ? !IsCreatable : !IsUpdatable)
                return result.AddError(string.Format(IsNew ? "Brak uprawnień do utworzenia obiektu {0}." : "Brak uprawnień do zmiany obiektu {0}.", GetType().Name));

            OnBeforeSave(result);
            if (result.Fail)
                return result;
            result.Append(Validate());
            if (result.Fail)
                return result;
            // An unchanged stored object is not written again unless its table asks for it.
            if (!IsNew && !IsDeleted && !IsChanged && (adapter.Flags & TableFlags.SaveUnchanged) == 0)
                return result;

            var wasNew = IsNew;
            using (var scope = BeginTransaction(adapter))
            {
                SaveInternal(result);
                if (result.Succeed)
                    OnAfterSave(result);
                if (result.Succeed)
                    scope?.Complete();
                else if (scope != null && wasNew && !IsNew)
                {
                    // The insert is rolled back with the scope: the object is new again.
                    adapter.CacheInfo.Remove(Id);
                    Id = ZeroId;
                    Snapshot = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the object (insert, update, or re-insert of a deleted one) without the hooks and
        /// validation, raising the adapter's change events around the write.
        /// </summary>
        internal void SaveInternal(Result result)
        {
            var adapter = GetAdapter();
            if (adapter.IsReadOnly)
            {
                result.AddError(string.Format(Strings.TableIsReadOnly, adapter.TableName));
                return;
            }
            var operation = IsNew || IsDeleted ? OperationType.Insert : OperationType.Update;
            adapter.OnObjectChanging(operation, this);
            var write = new Result();
            try
            {
                SaveToDb(write);
            }
            catch (Exception e)
            {
                write.AddError(e);
            }
            result.Append(write);
            if (write.Fail)
                return;
            _isDeleted = false;
            TakeSnapshot();
            adapter.OnObjectChanged(operation, this);
        }

        public virtual Result Delete()
        {
            var result = ValidateOnDelete();
            if (result.Fail || IsNew)
                return result;
            OnBeforeDelete(result);
            if (result.Fail)
                return result;

            var adapter = GetAdapter();
            using (var scope = BeginTransaction(adapter))
            {
                adapter.OnObjectChanging(OperationType.Delete, this);
                var write = new Result();
                try
                {
                    adapter.Provider.DeleteDbObject(this, write);
                }
                catch (Exception e)
                {
                    write.AddError(e);
                }
                result.Append(write);
                if (write.Succeed)
                {
                    adapter.OnObjectChanged(OperationType.Delete, this);
                    OnAfterDelete(result);
                }
                if (result.Succeed)
                    scope?.Complete();
                else if (scope != null)
                    _isDeleted = false;
            }
            return result;
        }

        public virtual Result Load(int id)
        {
            return Load(id, false);
        }

        public virtual Result Load(int id, bool bypassCache)
        {
            var result = new Result();
            try
            {
                if (!LoadInternal(id, bypassCache))
                    result.AddError(string.Format("Nie znaleziono obiektu {0} o identyfikatorze {1}.", GetType().Name, id));
            }
            catch (Exception e)
            {
                Id = ZeroId;
                result.AddError(e);
            }
            return result;
        }

        public virtual Result Reload(bool bypassCache = false)
        {
            return IsNew ? new Result() : Load(Id, bypassCache);
        }

        /// <summary>
        /// Fills the object with the row of the given id, from the cache unless bypassed; when no
        /// row is found the object is left cleared and new.
        /// </summary>
        internal bool LoadInternal(int id, bool bypassCache)
        {
            Clear();
            if (id == ZeroId)
                return false;
            Id = id;
            if ((!bypassCache && LoadFromCache()) || LoadFromDb())
                return true;
            Clear();
            Id = ZeroId;
            return false;
        }

        public Result Validate()
        {
            var result = new Result();
            foreach (var field in GetAdapter().Fields)
            {
                if (!field.IsRequired || !field.IsGetable)
                    continue;
                var value = field.GetValue((IDbObject)this);
                if (value == null || (value is string text && text.Trim().Length == 0))
                    result.AddError(field.ClrName, string.Format(Strings.FieldIsRequired, field.DisplayName));
            }
            return result;
        }

        public Result ValidateOnDelete()
        {
            var result = new Result();
            var adapter = GetAdapter();
            if (adapter.IsReadOnly)
                return result.AddError(string.Format(Strings.TableIsReadOnly, adapter.TableName));
            if (!IsDeletable)
                return result.AddError(string.Format("Brak uprawnień do usunięcia obiektu {0}.", GetType().Name));
            if (IsDeleted)
                result.AddError(string.Format("Obiekt {0} o identyfikatorze {1} jest już usunięty.", GetType().Name, Id));
            return result;
        }

        /// <summary>
        /// Sets every clearable mapped member to its default value.
        /// </summary>
        public virtual void Clear()
        {
            ClearFields();
            Snapshot = null;
            _isDeleted = false;
        }

        /// <summary>
        /// Makes a stored object new again, so that the next save inserts it.
        /// </summary>
        public void SetNew()
        {
            Id = ZeroId;
            Snapshot = null;
            _isDeleted = false;
        }

        /// <summary>
        /// Marks the object as deleted from its table; saving it then inserts it again with its id.
        /// </summary>
        public void SetDeleted()
        {
            _isDeleted = true;
        }

        /// <summary>
        /// Called by the adapter once the object's members were read from a row.
        /// </summary>
        internal void SetLoaded()
        {
            _isDeleted = false;
            TakeSnapshot();
        }

        private static TransactionScope BeginTransaction(TableAdapter adapter)
        {
            // An ambient transaction of the caller is joined as it is.
            var provider = adapter.Provider;
            if (provider == null || !provider.UseTransactions || Transaction.Current != null)
                return null;
            return provider.CreateTransactionScope(TransactionScopeOption.Required);
        }

        internal abstract void SaveToDb(Result result);

        internal abstract bool LoadFromDb();

        internal abstract bool LoadFromCache();

        internal abstract void ClearFields();

        internal abstract void TakeSnapshot();

        internal abstract bool HasChangedFields();

        #endregion

        #region Copy and compare

        /// <summary>
        /// A new object of the type holding the mapped values and the state of this one.
        /// </summary>
        internal abstract DbObject CloneObject();

        internal DbObject ShallowCopy()
        {
            var copy = (DbObject)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        internal void CopyState(DbObject source)
        {
            Snapshot = source.Snapshot;
            _isDeleted = source._isDeleted;
        }

        object ICloneable.Clone()
        {
            return CloneObject();
        }

        public bool Equals(IDbObject other)
        {
            return IdEqualityComparer.Equals(this, other);
        }

        // Stored objects equal by type and id (the callers group and compare objects loaded apart).
        public override bool Equals(object obj)
        {
            return Equals(obj as IDbObject);
        }

        public override int GetHashCode()
        {
            return IdEqualityComparer.GetHashCode(this);
        }

        // The callers compare objects loaded apart with == and != (and cast to DbObject to do so).
        public static bool operator ==(DbObject a, DbObject b)
        {
            return IdEqualityComparer.Equals(a, b);
        }

        public static bool operator !=(DbObject a, DbObject b)
        {
            return !IdEqualityComparer.Equals(a, b);
        }

        internal static bool ValuesEqual(object a, object b)
        {
            if (a is byte[] x && b is byte[] y)
                return x.SequenceEqual(y);
            return Equals(a, b);
        }

        public static bool IsNullOrNew(IDbObject dbObject)
        {
            return dbObject == null || dbObject.IsNew;
        }

        public static bool FieldsEqual(IDbObject a, IDbObject b, IEnumerable<FieldDef> fields)
        {
            if (a == null || b == null)
                return ReferenceEquals(a, b);
            return fields.All(field => ValuesEqual(field.GetValue(a), field.GetValue(b)));
        }

        /// <summary>
        /// The fields whose values differ, each with the value in b as Prev and in a as Next.
        /// </summary>
        public static IEnumerable<FieldDiff> Differences(IDbObject a, IDbObject b, IEnumerable<FieldDef> fields)
        {
            foreach (var field in fields)
            {
                var next = a == null ? null : field.GetValue(a);
                var prev = b == null ? null : field.GetValue(b);
                if (!ValuesEqual(prev, next))
                    yield return new FieldDiff(field, prev, next);
            }
        }

        #endregion

        #region Static access by type

        public static IDbObject Create(Type type)
        {
            return (IDbObject)Activator.CreateInstance(type);
        }

        /// <summary>
        /// The object of the given type and id, or a new one when no such row exists.
        /// </summary>
        public static DbObject GetOrCreate(Type type, int id)
        {
            Func<DbObject> create = () => type.IsAbstract
                ? (DbObject)Factory.GetTableAdapter(type).CreateObject()
                : (DbObject)Activator.CreateInstance(type);
            var dbObject = create();
            return dbObject.LoadInternal(id, false) ? dbObject : create();
        }

        public static T Get<T>(int id) where T : DbObject<T>, new()
        {
            return DbObject<T>.Get(id);
        }

        public static T Get<T>(int? id) where T : DbObject<T>, new()
        {
            return DbObject<T>.Get(id);
        }

        public static T Get<T>(Expression<Func<T, bool>> predicate) where T : DbObject<T>, new()
        {
            return DbObject<T>.Get(predicate);
        }

        public static T GetOrCreate<T>(int id) where T : DbObject<T>, new()
        {
            return DbObject<T>.GetOrCreate(id);
        }

        public static DbObjectSelector<T> Where<T>(Expression<Func<T, bool>> predicate) where T : DbObject<T>, new()
        {
            return DbObject<T>.Where(predicate);
        }

        public static DbObjectSelector<T> WhereIn<T>(Expression<Func<T, int>> field, IEnumerable<int> values) where T : DbObject<T>, new()
        {
            return DbObject<T>.WhereIn(field, values);
        }

        public static DbObjectSelector<T> All<T>() where T : DbObject<T>, new()
        {
            return DbObject<T>.All();
        }

        #endregion
    }
}
