/*
 * The adapter of one DbObject type T: loads and deletes through selectors, names columns from
 * member expressions, copies and reads member values with the compiled accessors of T, and owns
 * the object cache of T chosen by its [DbCache] attribute.
 */
using System;
using System.Linq.Expressions;
using Worm.Provider;
using Worm.Resource;

namespace Worm
{
    public class TableAdapter<T> : TableAdapter where T : DbObject<T>, new()
    {
        private readonly DbObjectCache<T> _cache;

        public TableAdapter(DbProvider provider) : base(typeof(T), provider)
        {
            _cache = DbObjectCache<T>.Create(this);
        }

        public IDbObjectCache<T> Cache => _cache;

        public override IDbObjectCache CacheInfo => _cache;

        internal DbObjectCache<T> ObjectCache => _cache;

        #region Objects

        public override IDbObject CreateObject()
        {
            return new T();
        }

        public override IDbSet CreateSet()
        {
            return new DbSet<T>();
        }

        public override IDbObjectCommand CreateSelector()
        {
            return new DbObjectSelector<T>(this);
        }

        public DbObjectSelector<T> Where(Expression<Func<T, bool>> predicate)
        {
            return new DbObjectSelector<T>(this).Where(predicate);
        }

        public DbObjectSelector<T> All()
        {
            return new DbObjectSelector<T>(this).All();
        }

        /// <summary>
        /// Fills the object with the first row of the selector; false when there is none.
        /// </summary>
        public bool Load(T dbObject, DbObjectSelector<T> selector)
        {
            if (selector.IsEmpty)
                return false;
            if (!Provider.LoadDbObject(dbObject, selector))
                return false;
            selector._onLoad?.Invoke(dbObject);
            return true;
        }

        /// <summary>
        /// Adds to the set the objects of the selector's rows (at most its limit).
        /// </summary>
        public void Load(DbSet<T> set, DbObjectSelector<T> selector)
        {
            if (selector.IsEmpty)
                return;
            foreach (var dbObject in selector.AsEnumerable())
            {
                selector._onLoad?.Invoke(dbObject);
                set.Add(dbObject);
            }
        }

        /// <summary>
        /// Deletes the rows of the selector at once, with no per-object hooks or events; the
        /// cache of the type is emptied. Returns the number of deleted rows.
        /// </summary>
        public int Delete(DbObjectSelector<T> selector)
        {
            if (selector.IsEmpty)
                return 0;
            if (IsReadOnly)
                throw new WormException(string.Format(Strings.TableIsReadOnly, TableName));
            int count = Provider.DeleteDbObjects(selector);
            if (count > 0)
                _cache.Clear();
            return count;
        }

        /// <summary>
        /// Writes the object without its validation and hooks.
        /// </summary>
        public void Save(T dbObject, Result result)
        {
            dbObject.SaveInternal(result);
        }

        /// <summary>
        /// Copies the values of all mapped members (the id too).
        /// </summary>
        public void CopyObject(T source, T target)
        {
            foreach (var field in Fields)
            {
                if (field.IsGetable && field.IsSetable)
                    field.SetValue(target, field.GetValue(source));
            }
        }

        internal object[] GetValues(T dbObject)
        {
            var fields = Fields;
            var values = new object[fields.Length];
            for (int i = 0; i < fields.Length; i++)
                values[i] = fields[i].GetValue(dbObject);
            return values;
        }

        #endregion

        #region Member names

        public FieldDef GetFieldDef<TVal>(Expression<Func<T, TVal>> field)
        {
            return GetFieldDefByClrName(GetMemberName(field));
        }

        /// <summary>
        /// The column of the member, as DbFieldName gives it, or the quoted member name when the
        /// member is not mapped.
        /// </summary>
        public string GetDbFieldName<TVal>(Expression<Func<T, TVal>> field)
        {
            var name = GetMemberName(field);
            var fieldDef = GetFieldDefByClrName(name);
            return fieldDef != null ? DbFieldName(fieldDef) : Provider.ObjectName(name);
        }

        private static string GetMemberName(LambdaExpression expression)
        {
            var body = expression.Body;
            while (body is UnaryExpression unary &&
                   (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                body = unary.Operand;
            if (body is MemberExpression member && member.Expression is ParameterExpression)
                return member.Member.Name;
            throw new NotSupportedException("Expression must select a member of " + typeof(T).Name + ": " + expression);
        }

        #endregion

        #region Cache

        internal override void OnCacheChanged(OperationType operation, DbObject dbObject)
        {
            if (dbObject is T typed)
                _cache.OnLocalChange(operation, typed);
            else
                _cache.Clear();
        }

        internal override void OnCacheRemoteChanged(OperationType operation, int id)
        {
            _cache.OnRemoteChange(operation, id);
        }

        #endregion
    }
}
