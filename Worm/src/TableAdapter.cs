/*
 * Maps one DbObject type to its table. The mapping is read by reflection: the [DbTable] attribute
 * of the type gives the table name (the type name when none; Factory.DefaultSchema is put in front
 * unless the name holds a schema or the table has TableFlags.NoDefaultSchema), its WHERE prefilter
 * and flags, and every property or field with [DbField] along the type's base chain becomes a
 * FieldDef (base members first, the column named after the member when the attribute names none).
 * The field lists and the SQL texts built from them by the provider are kept until the provider
 * changes. The adapter also raises the change events of its objects and keeps their cache current.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Worm.Provider;
using Worm.Resource;

namespace Worm
{
    public abstract class TableAdapter : ISelectorFactory
    {
        private DbProvider _provider;
        private DbProvider _typesProvider;
        private readonly DbTableAttribute _tableAttribute;
        private FieldDef[] _fields;
        private FieldDef[] _creatableFields, _insertableFields, _updatableFields, _writableFields, _clearableFields;
        private FieldDef _identityField;
        private Dictionary<string, FieldDef> _byClrName, _byDbName;
        private string _tableName, _tableNameSchema;
        private string _insertQuery, _updateQuery, _selectQuery, _deleteQuery, _deleteRollbackQuery, _whereIdQuery;

        protected TableAdapter(Type objectType, DbProvider provider)
        {
            ObjectType = objectType;
            _provider = provider;
            _tableAttribute = (DbTableAttribute)Attribute.GetCustomAttribute(objectType, typeof(DbTableAttribute), true);
            Flags = _tableAttribute?.Flags ?? TableFlags.None;
            var custom = (DbCustomQueryAttribute)Attribute.GetCustomAttribute(objectType, typeof(DbCustomQueryAttribute), true);
            if (custom != null && !string.IsNullOrEmpty(custom.Text))
            {
                CustomQuery = custom.QueryType;
                if ((custom.QueryType & QueryType.Select) != 0)
                    _selectQuery = custom.Text;
                if ((custom.QueryType & QueryType.Insert) != 0)
                    _insertQuery = custom.Text;
                if ((custom.QueryType & QueryType.Update) != 0)
                    _updateQuery = custom.Text;
                if ((custom.QueryType & QueryType.Delete) != 0)
                    _deleteQuery = custom.Text;
            }
        }

        public Type ObjectType { get; }

        public string ObjectTypeName => TypeResolver.ResolveName(ObjectType);

        internal TableFlags Flags { get; }

        /// <summary>
        /// The provider of this table; Factory.Provider while none was given. A ProviderChanging
        /// handler may return the provider to use instead of the one being set.
        /// </summary>
        public DbProvider Provider
        {
            get { return _provider ?? Factory.Provider; }
            set
            {
                var handler = ProviderChanging;
                if (handler != null)
                    value = handler(this, new ProviderChangingEventArgs(Provider, value)) ?? value;
                if (_provider == value)
                    return;
                _provider = value;
                ResetQueries();
                CacheInfo.Clear();
            }
        }

        public event ProviderChangingEventHandler ProviderChanging;

        /// <summary>
        /// Which of the queries were given as text (DbCustomQuery or set by the caller) and stay
        /// when the provider changes.
        /// </summary>
        public QueryType CustomQuery { get; set; }

        public bool IsReadOnly => (Flags & TableFlags.ReadOnly) != 0;

        /// <summary>
        /// The WHERE condition of the [DbTable] attribute, added to every query of the table.
        /// </summary>
        public string Prefilter => _tableAttribute?.Criterion;

        #region Table name

        public string TableName
        {
            get
            {
                if (_tableName != null && _tableNameSchema == Factory.DefaultSchema)
                    return _tableName;
                if (_tableName != null)
                {
                    // the queries were made for the name under the former default schema
                    if ((CustomQuery & QueryType.Select) == 0) _selectQuery = null;
                    if ((CustomQuery & QueryType.Insert) == 0) _insertQuery = null;
                    if ((CustomQuery & QueryType.Update) == 0) _updateQuery = null;
                    if ((CustomQuery & QueryType.Delete) == 0) _deleteQuery = null;
                    _deleteRollbackQuery = _whereIdQuery = null;
                }
                _tableNameSchema = Factory.DefaultSchema;
                var name = _tableAttribute?.TableName;
                if (string.IsNullOrEmpty(name))
                    name = ObjectType.Name;
                if (!name.Contains('.') && !string.IsNullOrEmpty(Factory.DefaultSchema) &&
                    (Flags & TableFlags.NoDefaultSchema) == 0 && !IsErpTable)
                    name = Factory.DefaultSchema + "." + name;
                return _tableName = name;
            }
        }

        /// <summary>
        /// The ERP integration (Hydra.*) maps the ERP's own tables, which stand outside the program's
        /// default schema, as the domain's mappings of those tables say with NoDefaultSchema.
        /// </summary>
        private bool IsErpTable => ObjectType.Namespace?.StartsWith("Hydra.") == true;

        public string TableSchema
        {
            get
            {
                var name = TableName;
                int dot = name.LastIndexOf('.');
                return dot < 0 ? null : name.Substring(0, dot);
            }
        }

        public string TableNameWithoutSchema
        {
            get
            {
                var name = TableName;
                return name.Substring(name.LastIndexOf('.') + 1);
            }
        }

        #endregion

        #region Fields

        public FieldDef[] Fields
        {
            get
            {
                var fields = _fields ?? (_fields = CreateFields());
                var provider = Provider;
                if (provider != null && provider != _typesProvider)
                    SetDbTypes(provider);
                return fields;
            }
        }

        /// <summary>
        /// Columns of the table (fields not read by a select text).
        /// </summary>
        public FieldDef[] CreatableFields => _creatableFields ?? (_creatableFields = Fields.Where(f => f.IsCreatable).ToArray());

        /// <summary>
        /// Columns written by insert and update: the table's columns except the identity.
        /// </summary>
        public FieldDef[] WritableFields => _writableFields ?? (_writableFields = CreatableFields.Where(f => !f.IsIdentity).ToArray());

        /// <summary>
        /// Writable columns whose insert value is a parameter (not an insert text).
        /// </summary>
        public FieldDef[] InsertableFields => _insertableFields ?? (_insertableFields = WritableFields.Where(f => f.IsInsertable).ToArray());

        /// <summary>
        /// Writable columns whose update value is a parameter (not an update text).
        /// </summary>
        public FieldDef[] UpdatableFields => _updatableFields ?? (_updatableFields = WritableFields.Where(f => f.IsUpdatable).ToArray());

        /// <summary>
        /// Columns reset by DbObject.Clear and written back when a deleted object is saved again.
        /// </summary>
        public FieldDef[] ClearableFields => _clearableFields ?? (_clearableFields = CreatableFields.Where(f => f.IsClearable).ToArray());

        public FieldDef IdentityField
        {
            get
            {
                return _identityField ?? (_identityField =
                    Fields.FirstOrDefault(f => f.IsIdentity) ?? GetFieldDefByClrName(nameof(DbObject.Id)));
            }
        }

        public FieldDef GetFieldDefByClrName(string clrName)
        {
            var fields = Fields;
            if (_byClrName == null)
                _byClrName = fields.GroupBy(f => f.ClrName).ToDictionary(g => g.Key, g => g.Last());
            _byClrName.TryGetValue(clrName ?? "", out var field);
            return field;
        }

        public FieldDef GetFieldDefByDbName(string dbName)
        {
            var fields = Fields;
            if (_byDbName == null)
                _byDbName = fields.ToDictionary(f => f.DbName, StringComparer.OrdinalIgnoreCase);
            _byDbName.TryGetValue(dbName ?? "", out var field);
            return field;
        }

        private FieldDef[] CreateFields()
        {
            var chain = new List<Type>();
            for (var type = ObjectType; type != null && type != typeof(object); type = type.BaseType)
                chain.Insert(0, type);

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                       BindingFlags.DeclaredOnly;
            var fields = new List<FieldDef>();
            foreach (var type in chain)
            {
                var members = type.GetProperties(flags).Cast<MemberInfo>()
                    .Concat(type.GetFields(flags).Where(f => !f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)));
                foreach (var member in members)
                {
                    var attr = (DbFieldAttribute)Attribute.GetCustomAttribute(member, typeof(DbFieldAttribute), false);
                    int mapped = fields.FindIndex(f => f.ClrName == member.Name);
                    if (mapped >= 0 && member is PropertyInfo property && IsOverride(property))
                    {
                        // An override keeps the base member (its accessors are virtual); an
                        // attribute on the override replaces the base one, keeping its name and flags.
                        if (attr != null)
                        {
                            var baseField = fields[mapped];
                            attr.Name = attr.Name ?? baseField.DbName;
                            attr.Flags |= baseField.Flags;
                            fields[mapped] = new FieldDef(this, attr, baseField.MemberInfo);
                        }
                        continue;
                    }
                    if (attr == null)
                        continue;
                    attr.Name = attr.Name ?? member.Name;
                    var field = new FieldDef(this, attr, member);
                    // A member hiding a base one under the same column takes its place.
                    int same = fields.FindIndex(f => string.Equals(f.DbName, field.DbName, StringComparison.OrdinalIgnoreCase));
                    if (same >= 0)
                        fields[same] = field;
                    else
                        fields.Add(field);
                }
            }
            for (int i = 0; i < fields.Count; i++)
                fields[i].DbOrdinal = i;
            return fields.ToArray();
        }

        private static bool IsOverride(PropertyInfo property)
        {
            var accessor = property.GetGetMethod(true) ?? property.GetSetMethod(true);
            return accessor != null && accessor.GetBaseDefinition().DeclaringType != accessor.DeclaringType;
        }

        private void SetDbTypes(DbProvider provider)
        {
            _typesProvider = provider;
            foreach (var field in _fields)
            {
                var type = Nullable.GetUnderlyingType(field.Type) is Type underlying && underlying.IsEnum ? underlying : field.Type;
                field.DbTypeProp = provider.GetDbType(type);
                field.DbType = Nullable.GetUnderlyingType(field.Type) ?? field.Type;
            }
            ResetQueries();
        }

        /// <summary>
        /// The lists depend on the fields' SQL texts, which may change at run time (a FieldDef then
        /// sets the matching query to null).
        /// </summary>
        private void ResetFieldLists()
        {
            _creatableFields = _insertableFields = _updatableFields = _writableFields = _clearableFields = null;
            _deleteRollbackQuery = null;
        }

        /// <summary>
        /// Drops the SQL texts built for the provider; texts given by the caller stay.
        /// </summary>
        private void ResetQueries()
        {
            if ((CustomQuery & QueryType.Insert) == 0)
                _insertQuery = null;
            if ((CustomQuery & QueryType.Update) == 0)
                _updateQuery = null;
            if ((CustomQuery & QueryType.Select) == 0)
                _selectQuery = null;
            if ((CustomQuery & QueryType.Delete) == 0)
                _deleteQuery = null;
            _deleteRollbackQuery = null;
            _whereIdQuery = null;
        }

        #endregion

        #region Queries

        public string InsertQuery
        {
            get { return _insertQuery ?? (_insertQuery = Provider.InsertQuery(this)); }
            set
            {
                _insertQuery = value;
                if (value == null)
                    ResetFieldLists();
            }
        }

        public string UpdateQuery
        {
            get { return _updateQuery ?? (_updateQuery = Provider.UpdateQuery(this)); }
            set
            {
                _updateQuery = value;
                if (value == null)
                    ResetFieldLists();
            }
        }

        /// <summary>
        /// The select of all fields; {0} takes the TOP/LIMIT part and {1} the joins, WHERE and
        /// ORDER BY.
        /// </summary>
        public string SelectQuery
        {
            get { return _selectQuery ?? (_selectQuery = Provider.SelectQuery(this)); }
            set
            {
                _selectQuery = value;
                if (value == null)
                    ResetFieldLists();
            }
        }

        public string DeleteQuery
        {
            get { return _deleteQuery ?? (_deleteQuery = Provider.DeleteQuery(this)); }
        }

        public string DeleteRollbackQuery
        {
            get { return _deleteRollbackQuery ?? (_deleteRollbackQuery = Provider.DeleteRollbackQuery(this)); }
        }

        /// <summary>
        /// The WHERE of one row by its id (and the table's prefilter).
        /// </summary>
        public string WhereIdQuery
        {
            get
            {
                if (_whereIdQuery == null)
                {
                    var provider = Provider;
                    var id = IdentityField.DbName;
                    _whereIdQuery = " WHERE " + FilterWhere(provider.ObjectName(id) + "=" + provider.ParameterName(id));
                }
                return _whereIdQuery;
            }
        }

        /// <summary>
        /// The column of the field qualified by the table, as used in WHERE and ORDER BY.
        /// </summary>
        public string DbFieldName(FieldDef field)
        {
            var provider = Provider;
            if (!field.IsCreatable)
                return provider.CustomText(field.SelectText, field.DbName);
            return provider.ObjectName(TableName) + "." + provider.ObjectName(field.DbName);
        }

        /// <summary>
        /// Joins the table's prefilter to a WHERE condition.
        /// </summary>
        public string FilterWhere(string where)
        {
            var prefilter = Prefilter;
            if (string.IsNullOrEmpty(prefilter))
                return where;
            if (string.IsNullOrEmpty(where))
                return prefilter;
            return "(" + prefilter + ") AND (" + where + ")";
        }

        #endregion

        #region Objects

        public abstract IDbObject CreateObject();

        public abstract IDbSet CreateSet();

        public abstract IDbObjectCommand CreateSelector();

        /// <summary>
        /// Reads a row whose columns come in the order of Fields (the generated select); a custom
        /// select is read by column names instead.
        /// </summary>
        public void SetFieldsOrdered<TObj>(TObj dbObject, IDataRecord record)
        {
            if ((CustomQuery & QueryType.Select) != 0)
            {
                SetFieldsUnordered(dbObject, record);
                return;
            }
            var fields = Fields;
            int count = Math.Min(fields.Length, record.FieldCount);
            for (int i = 0; i < count; i++)
                SetField(dbObject, fields[i], record.GetValue(i));
            (dbObject as DbObject)?.SetLoaded();
        }

        /// <summary>
        /// Reads a row by column names; fields without a column keep their values.
        /// </summary>
        public void SetFieldsUnordered<TObj>(TObj dbObject, IDataRecord record)
        {
            for (int i = 0; i < record.FieldCount; i++)
            {
                var field = GetFieldDefByDbName(record.GetName(i));
                if (field != null)
                    SetField(dbObject, field, record.GetValue(i));
            }
            (dbObject as DbObject)?.SetLoaded();
        }

        private static void SetField<TObj>(TObj dbObject, FieldDef field, object value)
        {
            if (value is DBNull)
                value = null;
            if (field.Converter != null)
                field.SetConvertValue(dbObject, value);
            else
                field.SetValue(dbObject, ToFieldType(value, field.Type));
        }

        /// <summary>
        /// Converts a value read from the database to the member's type (null stays null).
        /// </summary>
        internal static object ToFieldType(object value, Type type)
        {
            if (value == null || value is DBNull)
                return null;
            return TypeHelper.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Schema

        public Result CreateTable()
        {
            return Provider.CreateTable(this);
        }

        public Result DropTable()
        {
            return Provider.DropTable(this);
        }

        public bool TableExists()
        {
            return Provider.TableExists(this);
        }

        public bool FieldExists(string fieldDbName)
        {
            return Provider.FieldExists(this, fieldDbName);
        }

        public Result RenameField(string oldFieldName, string newFieldName)
        {
            return Provider.RenameField(this, oldFieldName, newFieldName);
        }

        /// <summary>
        /// Renames the table of an older name (schema taken from this table when not given) to
        /// this one's.
        /// </summary>
        public Result RenameTableFrom(string oldTableName)
        {
            return Provider.RenameTable(oldTableName, this);
        }

        /// <summary>
        /// The statements that bring the table in line with the mapping; none for a read-only one.
        /// </summary>
        public IEnumerable<string> TableUpdateBatch(Result result)
        {
            return Provider.TableUpdateBatch(this, result);
        }

        #endregion

        #region Cache and events

        public abstract IDbObjectCache CacheInfo { get; }

        public event ObjectChangingEventHandler ObjectChanging;

        public event ObjectChangedEventHandler ObjectChanged;

        internal void OnObjectChanging(OperationType operation, DbObject dbObject)
        {
            ObjectChanging?.Invoke(this, new ObjectChangingEventArgs(operation, dbObject));
        }

        /// <summary>
        /// Announces a change made here: the cache takes it, then ObjectChanged is raised.
        /// </summary>
        public void OnObjectChanged(OperationType operation, DbObject dbObject)
        {
            OnCacheChanged(operation, dbObject);
            ObjectChanged?.Invoke(this, new ObjectChangedEventArgs(operation, dbObject));
        }

        /// <summary>
        /// Announces a change of the object with the given id made by another workstation.
        /// </summary>
        public void OnObjectChanged(OperationType operation, int id, Guid? workstationId = null)
        {
            OnCacheRemoteChanged(operation, id);
            ObjectChanged?.Invoke(this, new ObjectChangedEventArgs(operation, id, this, workstationId));
        }

        internal abstract void OnCacheChanged(OperationType operation, DbObject dbObject);

        internal abstract void OnCacheRemoteChanged(OperationType operation, int id);

        #endregion

        public override string ToString()
        {
            return ObjectType.Name + " (" + TableName + ")";
        }
    }
}
