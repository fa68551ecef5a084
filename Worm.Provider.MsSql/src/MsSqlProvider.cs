/*
 * Implements the SQL Server side of the data layer: connections and commands, existence checks
 * against the sys catalog views, schema creation and transfer, sp_rename statements, and CREATE
 * TABLE and incremental ALTER batches. Each check or lookup opens a short-lived connection from
 * GetConnection. Schema diffing loads column metadata through the nested DbFieldInfo record, which
 * reads INFORMATION_SCHEMA and the sys views. Names without a schema resolve against dbo.
 * CreateTableUpdateBatch only builds statements and records messages in the passed Result; it runs
 * none of them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using Worm.Resource;

namespace Worm.Provider
{
	/// <summary>
	/// Провайдер для Microsoft SQL сервера.
	/// </summary>
	/// <remarks>
	/// 	<para>Функциональность провайдера:</para>
	/// 	<list type="bullet">
	/// 		<item>
	/// 			<description>создание компонентов базы данных (Схема, Таблицы, Колонки, Индексы)</description>
	/// 		</item>
	/// 		<item>
	/// 			<description>выполнение запросов</description>
	/// 		</item>
	/// 		<item>
	/// 			<description>обновление схемы данных без потери данных</description>
	/// 		</item>
	/// 		<item>
	/// 			<description>переименование объектов данных</description>
	/// 		</item>
	/// 	</list>
	/// </remarks>
	public class MsSqlProvider : DbProvider
	{
		/// <summary>
		/// Largest size written as a fixed length for string and binary columns; CreateField writes
		/// larger sizes as (MAX), and Match compares lengths with this in mind.
		/// </summary>
		const int MaxFieldLength = 4000;

		/// <summary>
		/// Схема по умолчанию.
		/// </summary>
		const string DefaultSchema = "dbo";
		/// <summary>
		/// Cached major version; zero means it was not read yet or the read failed, so
		/// ServerVersion tries again on the next access.
		/// </summary>
		private int _serverVersion;

		public MsSqlProvider(string connectionString)
		{
			ConnectParams.ConnectionString = connectionString;
		}

		public MsSqlProvider(MsSqlParams connectParams)
			: this(connectParams.Server, connectParams.Database, connectParams.User, connectParams.Password)
		{
		}

		public MsSqlProvider(string server, string database, string user = null, string password = null)
			: base(server, database, user, password)
		{
		}

		public override ConnectParams CreateConnectParams()
		{
			return new MsSqlParams();
		}

		protected override ConnectParams CreateMasterConnectParams()
		{
			// Copies the current settings but targets master, so databases can be listed and
			// checked even when the configured one does not exist yet.
			return new MsSqlParams(ConnectParams) { Database = "master" };
		}

		protected override String RenameTableQuery(TableAdapter adapter, string currentTableName)
		{
			// sp_rename takes the current name, which may carry the schema, and a bare new name,
			// hence TableNameWithoutSchema.
			return string.Concat("sp_rename '", currentTableName, "','", adapter.TableNameWithoutSchema, "'");
		}

		protected override string RenameFieldQuery(TableAdapter adapter, string currentFieldName, string newFieldName)
		{
			// For a column the old name must be table.column and the new one bare, e.g.
			// 'dbo.Users.Nm' renamed to 'Name'.
			var oldFieldName = adapter.TableName + "." + currentFieldName;
			return string.Concat("sp_rename '", oldFieldName, "','", newFieldName, "'");
		}

		/// <summary>
		/// Версия сервера.
		/// </summary>
		private int ServerVersion
		{
			get
			{
				if (_serverVersion <= 0)
				{
					// Any connection or parse failure leaves the value at zero, so DbNowFunction
					// then returns GETDATE().
					try
					{
						using (var conn = GetConnection())
						{
							// A version string such as "15.00.2000" keeps only the part before the
							// first dot, giving 15.
							_serverVersion = Convert.ToInt32(conn.Connection.ServerVersion.Split('.')[0]);
						}
					}
					catch
					{
					}
				}
				return _serverVersion;
			}
		}

		public override String DbNowFunction
		{
			get
			{
				// Version 10 and later get SYSDATETIME(); older servers and an unknown version (0)
				// fall back to GETDATE().
				if (ServerVersion >= 10)
					return "SYSDATETIME()";
				return "GETDATE()";
			}
		}

		public override DateTime DbNow
		{
			// Converting through SqlDateTime rounds the value to the 1/300 second precision of the
			// datetime type and fails for dates it cannot hold.
			get { return new SqlDateTime(base.DbNow).Value; }
		}

		public override IEnumerable<string> GetServers()
		{
			// Lists instances found on the network: column 0 and column 1 are joined as
			// "first\second", or column 0 alone when column 1 is DBNull, e.g. HOST and SQLEXPRESS
			// give HOST\SQLEXPRESS.
			return SqlDataSourceEnumerator.Instance.GetDataSources().Rows.Cast<DataRow>()
					.Select(row =>
					{
						var instanceName = (string)row[0];
						var serverName = row[1] is DBNull ? null : (string)row[1];

						return instanceName + (serverName == null ? "" : "\\" + serverName);
					});
		}

		public override IEnumerable<string> GetDatabases()
		{
			try
			{
				using (var conn = GetConnection(MasterConnectParams))
				{
					// ToArray reads all rows while the connection is still open; a lazy sequence
					// would be enumerated after disposal.
					return conn.Connection.GetSchema("Databases")
						.Rows.Cast<DataRow>()
						.Select(row => (string)row["database_name"]).ToArray();

				}
			}
			catch
			{
				// Any failure, such as no access to master, yields an empty list instead of an
				// exception.
				return Enumerable.Empty<string>();
			}
		}

		protected override DbConnection CreateUnderlyingConnection(ConnectParams connectParams)
		{
			return new SqlConnection(connectParams.ConnectionString);
		}

		/// <summary>
		/// Создает команду для работы с базой данных.
		/// </summary>
		public override DbCommand CreateCommand(WormConnection connection, string query)
		{
			// The cast requires the wrapped connection to be a SqlConnection; every command gets
			// the provider-wide CommandTimeout.
			return new SqlCommand(query, (SqlConnection)connection.Connection) { CommandTimeout = CommandTimeout };
		}

		/// <summary>
		/// Создает параметр команды на основе типизированной структуры данных.
		/// </summary>
		public override DbParameter CreateParameter(FieldDef field, object value)
		{
			// Null is sent as DBNull, and the DbType comes from the field definition rather than
			// from the value, so a null parameter is still typed.
			return new SqlParameter(field.DbName, value ?? DBNull.Value) {DbType = (DbType) field.DbTypeProp.DbType};
		}

		public override DbParameter CreateParameter(KeyValuePair<string, TypedValue> parameter)
		{
			return new SqlParameter(parameter.Key, parameter.Value.Value ?? DBNull.Value) { DbType = (DbType)GetDbType(parameter.Value.Type).DbType };
		}

		/// <summary>
		/// Существует ли база данных
		/// </summary>
		public override bool DatabaseExists()
		{
			var sql = @"SELECT name FROM sys.databases WHERE name = @name";
			var parameters = new DbParameters {
				{"name", typeof(string), ConnectParams.Database}
			};
			using (var conn = GetConnection(MasterConnectParams))
			using (DbCommand command = CreateCommand(conn, sql, parameters))
			{
				// ExecuteScalar returns null when no row matches; the query runs on master because
				// the target database may not exist.
				return command.ExecuteScalar() != null;
			}
		}

		/// <summary>
		/// Проверяет наличие схемы у объекта в бд
		/// </summary>
		public override bool SchemaExists(TableAdapter adapter)
		{
			string schema = adapter.TableSchema;

			// A table without an explicit schema uses the default one, so it counts as present
			// without a query.
			if (string.IsNullOrEmpty(schema))
				return true;

			String sql = @"SELECT schema_id FROM sys.schemas WHERE schema_id=SCHEMA_ID(@schema)";
			var parameters = new DbParameters {
				{"schema", typeof(string), schema}
			};

			using (WormConnection conn = GetConnection())
			using (DbCommand command = CreateCommand(conn, sql, parameters))
			{
				return command.ExecuteScalar() != null;
			}
		}

		/// <summary>
		/// Создает схему описанную в таблице
		/// </summary>
		public override Result CreateSchema(TableAdapter adapter)
		{
			var result = new Result();

			// Read-only adapters, tables without a schema and existing schemas all return an empty
			// Result and send no statement.
			if (adapter.IsReadOnly)
				return result;

			if (string.IsNullOrEmpty(adapter.TableSchema))
				return result;

			if (SchemaExists(adapter))
				return result;

			string sql = "CREATE SCHEMA " + ObjectName(adapter.TableSchema);
			try
			{
				using (var conn = GetConnection())
				using (DbCommand command = CreateCommand(conn, sql))
				{
					command.ExecuteNonQuery();
				}
				result.AddInfo(string.Format(Strings.DatabaseSchemaCreated, ConnectParams.Database));
			}
			catch (Exception ex)
			{
				// A failure is only a warning; TransferFromSchema ignores this Result, and its
				// ALTER SCHEMA then reports an error if the schema is really missing.
				result.AddWarning(ex);
			}
			return result;
		}

		/// <summary>
		/// Перенос объекта из старой схемы в новую
		/// </summary>
		public override Result TransferFromSchema(string currentSchema, TableAdapter adapter)
		{
			var result = new Result();

			if (adapter.IsReadOnly)
				return result;

			// A table already present under its target name needs no move, so a repeated call does
			// nothing.
			if (TableExists(adapter))
				return result;

			if (string.IsNullOrEmpty(currentSchema))
				currentSchema = DefaultSchema;

			string newSchema = adapter.TableSchema;
			if (string.IsNullOrEmpty(newSchema))
				newSchema = DefaultSchema;

			// Both sides are normalized to dbo first, so "" and "DBO" count as the same schema and
			// nothing is transferred.
			if (string.Equals(currentSchema, newSchema, StringComparison.InvariantCultureIgnoreCase))
				return result;

			CreateSchema(adapter);

			try
			{
				// E.g. currentSchema "old", table "Users" and target "sales" move old.Users into
				// sales under the same table name.
				string sql = "ALTER SCHEMA " + ObjectName(newSchema) + " TRANSFER " + ObjectName(currentSchema + "." + adapter.TableNameWithoutSchema);
				using (var conn = GetConnection())
				using (var command = CreateCommand(conn, sql))
				{
					command.ExecuteNonQuery();
				}

				result.AddInfo(string.Format(Strings.TableSchemaHasChanged, adapter.TableName));
			}
			catch (Exception ex)
			{
				result.AddError(ex);
			}
			return result;
		}

		/// <summary>
		/// Существует ли таблица в базе
		/// </summary>
		public override bool TableExists(TableAdapter adapter)
		{
			string name = adapter.TableName;
			// Unqualified names get dbo, so OBJECT_ID does not resolve them through the connecting
			// user's default schema.
			if (string.IsNullOrEmpty(adapter.TableSchema))
				name = DefaultSchema + "." + name;

			return TableExists(name);
		}

		public override bool FieldExists(TableAdapter adapter, string fieldDbName)
		{
			string name = adapter.TableName;
			if (string.IsNullOrEmpty(adapter.TableSchema))
				name = DefaultSchema + "." + name;

			// The join to objects of type U limits matches to user tables, so a view with the same
			// column name does not count.
			const string sql = "SELECT CL.object_id FROM sys.columns CL INNER JOIN sys.objects T ON T.object_id = CL.object_id AND T.type in (N'U') WHERE CL.name=(@column) AND T.object_id=OBJECT_ID(@table)";
			var parameters = new DbParameters {
				{"column", typeof(string), fieldDbName},
				{"table", typeof(string), ObjectName(name)}
			};

			using (var conn = GetConnection())
			using (DbCommand command = CreateCommand(conn, sql, parameters))
			{
				return command.ExecuteScalar() != null;
			}
		}

		public override bool TableExists(string tableName)
		{
			// Type 'U' restricts the match to user tables, so a view with the same name returns
			// false.
			string sql = @"SELECT object_id FROM sys.objects WHERE object_id=OBJECT_ID(@table) AND type in (N'U')";
			var parameters = new DbParameters {
				{"table", typeof(string), ObjectName(tableName)}
			};

			using (WormConnection conn = GetConnection())
			using (DbCommand command = CreateCommand(conn, sql, parameters))
			{
				return command.ExecuteScalar() != null;
			}
		}

		protected override IEnumerable<String> CreateTableUpdateBatch(TableAdapter adapter, Result result)
		{
			var schema = adapter.TableSchema;
			if (string.IsNullOrEmpty(schema))
				schema = DefaultSchema;

			// Provider is static on DbObject<DbFieldInfo> and shared by all its users; it must
			// point at this provider before Load queries the database.
			Worm.DbObject<DbFieldInfo>.Provider = this;
			var existingFields = DbFieldInfo.Where(col => col.TableSchema == schema && col.TableName == adapter.TableNameWithoutSchema).Load();

			var targetFields = adapter.CreatableFields;

			var strcmp = StringComparer.InvariantCultureIgnoreCase;

			// 1.Удаление      
			var queries = new List<string>();
			// Step 1: database columns missing from CreatableFields are dropped;
			// CreateDropFieldQuery removes their indexes, default constraint and the column's
			// foreign keys before the column.
			foreach (var col in existingFields.Where(col => !Array.Exists(targetFields, f => strcmp.Equals(f.DbName, col.ColumnName))))
			{
				result.AddInfo(string.Format(Strings.TableFieldRemoving, col.ColumnName, adapter.TableName));
				queries.AddRange(CreateDropFieldQuery(adapter, col.ColumnName));
			}

			// 2.Добавление
			foreach (var field in targetFields.Where(f => !existingFields.Exists(c => strcmp.Equals(c.ColumnName, f.DbName))))
			{
				result.AddInfo(string.Format(Strings.TableFieldAdding, field.DbName, adapter.TableName));
				// A new column carries its constraint inline in the ADD; an index is added only
				// for unique or indexed fields.
				queries.Add("ALTER TABLE " + ObjectName(adapter.TableName) + " ADD " + CreateField(field) +
										CreateFieldConstraint(adapter, field));
				if (field.IsUnique || field.IsIndexed)
					queries.Add(CreateIndexQuery(adapter, field));
			}

			// 3.Обновление
			foreach (var field in targetFields)
			{
				// SingleOrDefault throws if two existing columns differ only by case; columns that
				// are new or that Match accepts are skipped.
				var column = existingFields.SingleOrDefault(col => strcmp.Equals(col.ColumnName, field.DbName));
				if (column == null || column.Match(field))
					continue;

				result.AddInfo(string.Format(Strings.TableFieldUpdating, field.DbName, adapter.TableName));

				// ALTER COLUMN fails while indexes or a default depend on the column, so these are
				// dropped first; identity columns keep their indexes, including the primary key.
				if (!field.IsIdentity)
					queries.AddRange(CreateDropIndexesQuery(adapter, field.DbName));
				queries.AddRange(CreateDropDefaultConstraintQuery(adapter, field.DbName));

				// ALTER COLUMN to NOT NULL fails while any row holds NULL, so
				// CreateUpdateNullValueQuery is queued before it.
				if (column.IsNullable && !field.IsNullable)
					queries.Add(CreateUpdateNullValueQuery(adapter, field));

				// Redefines type, size and nullability in place.
				queries.Add("ALTER TABLE " + ObjectName(adapter.TableName) + " ALTER COLUMN " + CreateField(field, false));

				// The constraint dropped above is re-added in table-level form, with FOR naming
				// the column.
				if (!field.IsIdentity)
					queries.Add("ALTER TABLE " + ObjectName(adapter.TableName) + " ADD" + CreateFieldConstraint(adapter, field) +
								" FOR " + ObjectName(field.DbName));

				if (field.IsUnique || field.IsIndexed)
					queries.Add(CreateIndexQuery(adapter, field));

				// A primary key is added only when the column becomes identity and was not before.
				if (field.IsIdentity && !column.IsIdentity)
					queries.Add("ALTER TABLE " + ObjectName(adapter.TableName) + " ADD PRIMARY KEY (" + ObjectName(field.DbName) + ")");
			}

			return queries;
		}

		/// <summary>
		/// Возвращает список таблиц
		/// </summary>
		public override IEnumerable<string> GetTables()
		{
			Worm.DbObject<DbFieldInfo>.Provider = this;
			// DbFieldInfo returns one row per column, so Distinct collapses the names to one per
			// table.
			return DbFieldInfo.All().Load().Select(dfi => dfi.TableSchema + "." + dfi.TableName).Distinct();
		}

		private IEnumerable<string> CreateDropFieldQuery(TableAdapter adapter, string columnName)
		{
			// Order matters, because DROP COLUMN fails while indexes, a default or foreign keys
			// still depend on the column. The statements are yielded lazily, so the lookups hit
			// the database only when the caller enumerates.
			foreach (var idx in CreateDropIndexesQuery(adapter, columnName))
				yield return idx;

			foreach (string str in CreateDropDefaultConstraintQuery(adapter, columnName))
				yield return str;

			foreach (string str in CreateDropForeignKeyQuery(adapter, columnName))
				yield return str;

			yield return "ALTER TABLE " + ObjectName(adapter.TableName) + " DROP COLUMN " + ObjectName(columnName);
		}

		private static string CreateDropForeignKeyQuery(TableAdapter adapter)
		{
			// Dynamic T-SQL that does nothing for a table without foreign keys; otherwise it
			// builds an ALTER TABLE DROP CONSTRAINT from sys.foreign_keys and runs it with
			// sp_executesql.
			return
				string.Format(
					"DECLARE @FKeyRemoveQuery NVarchar(max) IF EXISTS(SELECT 1 FROM sys.foreign_keys WHERE parent_object_id = OBJECT_ID(N'{0}')) BEGIN SELECT @FKeyRemoveQuery='ALTER TABLE {0} DROP CONSTRAINT [' + LTRIM(RTRIM([name])) + ']' FROM sys.foreign_keys WHERE parent_object_id = OBJECT_ID(N'{0}')EXECUTE Sp_executesql @FKeyRemoveQuery END",
					adapter.TableName);
		}

		private IEnumerable<string> CreateDropForeignKeyQuery(TableAdapter adapter, string columnName)
		{
			var parameters = new DbParameters {
				{"table", typeof(string), adapter.TableName},
				{"column", typeof(string), columnName}
			};

			var names = new List<String>();
			// Returns one row per foreign key of the table that includes the column.
			using (var conn = GetConnection())
			using (var command = CreateCommand(conn, @"SELECT DISTINCT fk.name
				FROM sys.foreign_keys fk
				JOIN sys.foreign_key_columns fkc ON fkc.constraint_object_id = fk.object_id
				JOIN sys.columns col ON col.object_id = fkc.parent_object_id AND col.column_id = fkc.parent_column_id
				WHERE fk.parent_object_id = object_id(@table) AND col.name=@column", parameters))
			using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
			{
				while (reader.Read())
				{
					names.Add((String)reader[0]);
				}
			}

			return names.Select(name => "ALTER TABLE " + ObjectName(adapter.TableName) + " DROP CONSTRAINT " + ObjectName(name));
		}

		private IEnumerable<string> CreateDropDefaultConstraintQuery(TableAdapter adapter, string columnName)
		{
			// A statement is emitted only when a constraint name comes back; columns without a
			// default produce nothing.
			string defaultName = GetCurrentDefaultValueConstraintName(adapter, columnName);
			if (defaultName != null)
				yield return "ALTER TABLE " + ObjectName(adapter.TableName) + " DROP CONSTRAINT " + ObjectName(defaultName);
		}

		private string GetCurrentDefaultValueConstraintName(TableAdapter adapter, string columnName)
		{
			var parameters = new DbParameters {
				{"table", typeof(string), adapter.TableName},
				{"column", typeof(string), columnName}
			};

			// The LEFT JOIN keeps the column row even without a default, leaving the name NULL;
			// type 'D' limits the match to default constraints.
			return GetScalarInternal<string>(@"SELECT dobj.name
				FROM sys.columns col
				LEFT OUTER JOIN sys.objects dobj ON dobj.object_id = col.default_object_id AND dobj.type = 'D'
				WHERE col.object_id = object_id(@table) AND col.name=@column", parameters);
		}

		protected override IEnumerable<String> GetFieldIndexes(TableAdapter adapter, string columnName)
		{
			var parameters = new DbParameters {
				{"table", typeof(string), adapter.TableName},
				{"column", typeof(string), columnName}
			};

			var result = new List<String>();
			// Returns one row per index covering the column, the primary key index included.
			using (var conn = GetConnection())
			using (var command = CreateCommand(conn, @"SELECT idx.name
				FROM sys.indexes idx
				LEFT JOIN sys.index_columns ico ON ico.object_id = idx.object_id and ico.index_id = idx.index_id
				LEFT JOIN sys.columns col ON col.object_id = idx.object_id and col.column_id = ico.column_id
				WHERE col.object_id = object_id(@table) AND col.name=@column", parameters))
			using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
			{
				while (reader.Read())
				{
					result.Add((String)reader[0]);
				}
			}

			return result;
		}

		public override DbDataAdapter GetDataAdapter(DbCommand command)
		{
			return new SqlDataAdapter((SqlCommand) command);
		}

		public override DbProvider CreateProvider(ConnectParams connectParams)
		{
			// The cast requires MsSqlParams; any other ConnectParams subclass throws
			// InvalidCastException.
			return new MsSqlProvider((MsSqlParams)connectParams);
		}

		/// <summary>
		/// Класс описывающий структуру таблицы в базе данных
		/// </summary>
		/// <remarks>
		/// Запрос возвращает информацию о каждой колонке заданной таблицы с учетом схемы
		/// </remarks>
		[DbTable(TableFlags.ReadOnly | TableFlags.CustomSelectQuery), DbCache(CacheMode.Remote, 100000, 1800)]
        [DbCustomQuery(QueryType.Select, 
			"SELECT{0} DISTINCT [ORDINAL_POSITION] AS [Id], ISC.*, " +
					      "CAST(CASE WHEN Idx.object_id IS NULL THEN 0 ELSE 1 END AS bit) AS IsIndexed, " +
						  "CAST(CASE WHEN Idx.IsIdentity IS NULL THEN 0 ELSE Idx.IsIdentity END AS bit) AS IsIdentity, " +
						  "CAST(CASE WHEN Idx.IsUnique IS NULL THEN 0 ELSE Idx.IsUnique END AS bit) AS IsUnique " +
				  "FROM [INFORMATION_SCHEMA].[COLUMNS] AS ISC " +
				  "INNER JOIN sys.tables AS T ON T.name = ISC.TABLE_NAME " +
				  "INNER JOIN sys.schemas AS S ON S.name = ISC.TABLE_SCHEMA AND S.schema_id = T.schema_id " +
				  "INNER JOIN sys.columns AS C ON C.name = ISC.COLUMN_NAME AND C.object_id = T.object_id " +
				  "LEFT JOIN " +
					  "(SELECT MAX(CAST(I.is_unique AS int)) AS IsUnique, MAX(CAST(I.is_primary_key AS int)) AS IsIdentity, IC.column_id, IC.object_id " +
						  "FROM sys.index_columns AS IC " +
						  "LEFT JOIN sys.indexes AS I ON I.object_id = IC.object_id AND I.index_id = IC.index_id AND I.type <> 0 " +
						  "GROUP BY IC.column_id, IC.object_id) as Idx " +
					  "ON Idx.column_id = C.column_id AND Idx.object_id = C.object_id {1}")]
		public sealed class DbFieldInfo : DbObject<DbFieldInfo>
		{
			/// <summary>
			/// One row per table column. The index subquery aggregates with MAX, so a column in
			/// several indexes is reported unique or primary key if any of those indexes is.
			/// </summary>
			[DbField("TABLE_SCHEMA")]
			public string TableSchema;
			[DbField("TABLE_NAME")]
			public string TableName;
			[DbField("COLUMN_NAME")]
			public string ColumnName;
			[DbField("DATA_TYPE")]
			public string DataType = "";
			/// <summary>
			/// INFORMATION_SCHEMA reports "YES" or "NO"; any other value reads as not nullable.
			/// </summary>
			[DbField("IS_NULLABLE")]
			string _isNullable;
			public bool IsNullable
			{
				get { return StringComparer.InvariantCultureIgnoreCase.Equals("YES", _isNullable); }
			}
			/// <summary>
			/// SQL Server reports -1 here for (MAX) columns, and Match relies on that.
			/// </summary>
			[DbField("CHARACTER_MAXIMUM_LENGTH")]
			public int        CharMaxLen;
			[DbField("NUMERIC_PRECISION")]
			public byte       NumPrecision;
			[DbField("NUMERIC_SCALE")]
			public int        NumScale;
			[DbField("IsIndexed")]
			public Boolean    IsIndexed;
			[DbField("IsIdentity")]
			public Boolean    IsIdentity;
			[DbField("IsUnique")]
			public Boolean    IsUnique;

			public Boolean Match(FieldDef field)
			{
				// True means the column needs no ALTER: type, nullability, uniqueness, primary key
				// and indexing must agree first, then length or precision.
				if (!StringComparer.InvariantCultureIgnoreCase.Equals(DataType, field.DbTypeProp.SqlType))
					return false;

				if (IsNullable != field.IsNullable)
					return false;

				// A primary key index is also unique, so an identity field is expected to show as
				// unique.
				if (IsUnique != (field.IsUnique || field.IsIdentity))
					return false;

				if (IsIdentity != field.IsIdentity)
					return false;

				// A plain index is required only when no unique or primary key index already
				// covers the column.
				if (!IsIndexed && field.IsIndexed && !IsUnique && !IsIdentity)
					return false;

				bool changed = false;
				if (DataType.EndsWith("char", StringComparison.OrdinalIgnoreCase) || DataType.EndsWith("binary", StringComparison.OrdinalIgnoreCase))
				{
					// Lengths are compared unless the column is (MAX) and the wanted size exceeds
					// 4000, which CreateField also writes as MAX. E.g. -1 against 8000 matches,
					// while -1 against 200 or 100 against 200 differ.
					if (CharMaxLen >= 0 || field.Size <= MaxFieldLength)
						changed = CharMaxLen != field.Size;
				}
				else if (DataType.Equals("decimal", StringComparison.OrdinalIgnoreCase))
					changed = NumPrecision != field.Size || NumScale != field.Scale;

				return !changed;
			}
		}

		protected override String CreateTableQuery(TableAdapter adapter)
		{
			var result = new StringBuilder();
			result.AppendFormat("CREATE TABLE {0} (", ObjectName(adapter.TableName));

			int count = 0;
			foreach (var f in adapter.CreatableFields)
			{
				if (count++ > 0)
					result.Append(',');

				result.Append(CreateField(f));

				// Identity columns get no inline constraint; their key is declared once after the
				// column list.
				if (!f.IsIdentity)
				{
					result.Append(CreateFieldConstraint(adapter, f));
				}
			}

			// The clustered primary key is added only when the identity field is creatable, so its
			// column is already in the list above.
			if (adapter.IdentityField.IsCreatable)
			{
				result.AppendFormat(", CONSTRAINT {0} PRIMARY KEY CLUSTERED ({1} ASC)",
														 ObjectName(PrimaryKeyName(adapter)), ObjectName(adapter.IdentityField.DbName));
			}
			result.Append(')');
			return result.ToString();
		}

		private String CreateField(FieldDef field, bool isCreate = true)
		{
			var result = new StringBuilder();
			result.AppendFormat("{0} {1}", ObjectName(field.DbName), field.DbTypeProp.SqlType);

			// -1 means unset. E.g. a string of size 8000 gives (MAX), decimal size 18 with scale 2
			// gives (18,2), and a scale alone gives (0,scale).
			if (field.Size >= 0 || field.Scale >= 0)
			{
				result.Append('(');
				if (((DbType)field.DbTypeProp.DbType == DbType.String || (DbType)field.DbTypeProp.DbType == DbType.Binary) && field.Size > MaxFieldLength)
					result.Append("MAX");
				else
					result.Append(field.Size >= 0 ? field.Size : 0);
				if (field.Scale >= 0)
					result.Append(',').Append(field.Scale);
				result.Append(')');
			}

			result.Append(!field.IsNullable ? " NOT NULL" : " NULL");

			// IDENTITY(1,1) is written only on create, since ALTER COLUMN cannot add it.
			if (field.IsIdentity && isCreate)
				result.Append(" IDENTITY(1,1)");

			return result.ToString();

		}

		protected override String SelectIdentityQuery(TableAdapter adapter)
		{
			// The leading semicolon lets this be appended to an INSERT in the same command;
			// SCOPE_IDENTITY returns the identity made in that scope, not one made by a trigger.
			return "; SELECT SCOPE_IDENTITY()";
		}
	}
}
