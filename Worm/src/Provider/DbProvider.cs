/*
 * Holds the database-neutral half of an ORM provider. Subclasses supply connections, commands,
 * parameters, schema checks and dialect-specific SQL, and this base class turns them into table,
 * database and object operations that report outcomes through Result instead of throwing. Most
 * queries are built from TableAdapter metadata, with identifiers wrapped by ObjectName and values
 * bound as parameters named by ParameterName. Every operation opens its own WormConnection through
 * GetConnection, except inside an ambient System.Transactions transaction with UseTransactions on,
 * where all calls share one enlisted connection per transaction until it completes.
 * CLR-to-database type mapping, the database clock offset and connection parameters are built
 * lazily on first use and then cached on the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Transactions;
using Worm.Core;

// ReSharper disable once CheckNamespace
namespace Worm.Provider
{
	public abstract class DbProvider
	{
		/// <summary>
		/// Size used for string columns when no size is given; binary columns use 16 in the same
		/// way.
		/// </summary>
		protected const int DefaultStringFieldSize = 40;
		protected const int DefaultBinaryFieldSize = 16;
		public static readonly DateTime DefaultNotNullDbDateTime = new DateTime(1900, 1, 1);
		/// <summary>
		/// Measured in minutes; CreateTransactionScope converts it with TimeSpan.FromMinutes.
		/// </summary>
		public static int TransactionTimeout = 10;
		public bool UsePreciseDateTime;

		/// <summary>
		/// Shared connections keyed by the local identifier of the ambient transaction; an entry is
		/// added by GetOrCreateTransConnection and removed when that transaction completes.
		/// </summary>
		private readonly Dictionary<string, WormConnection> _connections =
			new Dictionary<string, WormConnection>();

		private bool _useTransactions;
		public int CommandTimeout = 30;

		/// <summary>
		/// Built on first access of SupportedTypes and then kept, so later changes to
		/// UsePreciseDateTime do not change the DateTime mapping, although FormatValue reads the
		/// flag each time.
		/// </summary>
		private Dictionary<Type, DbTypeProperties> _supportedTypes = null;

		private ConnectParams _connectParams;
		/// <summary>
		/// TimeSpan.MinValue means the offset has not been measured yet; see DbNow and ResetDbNow.
		/// </summary>
		private TimeSpan _dbTimeOffset = TimeSpan.MinValue;

		protected DbProvider()
		{
		}

		protected DbProvider(string server, string database, string user = null,
			string password = null)
		{
			// Goes through the ConnectParams property, so the object is first built by the
			// subclass's CreateConnectParams, then filled with the server, database, credentials
			// and Factory.AppId.
			ConnectParams.Set(server, database, user, password, Factory.AppId);
		}

		protected virtual Dictionary<Type, DbTypeProperties> CreateSupportedTypes()
		{
			// One instance serves both DateTime and DateTime?; the precise flag switches both the
			// DbType and the SQL type name.
			var dbDateTime = new DbTypeProperties(
				UsePreciseDateTime ? DbType.DateTime2 : DbType.DateTime,
				UsePreciseDateTime ? "DATETIME2" : "DATETIME",
				DefaultNotNullDbDateTime);
			// Each entry gives the DbType, the SQL type name, the default value and, where
			// present, a size, precision and scale or a value converter. Example: decimal maps to
			// DECIMAL with 18 and 6, string to NVARCHAR with size 40. The Enum key stands for
			// every enum type (GetDbType redirects enums to it), TimeSpan is stored as BIGINT
			// through TimeSpanToLongConverter, and object falls back to an "UNKNOWN" SQL type.
			var types = new Dictionary<Type, DbTypeProperties>
			{

				// Numeric types
				{typeof (int), new DbTypeProperties(DbType.Int32, "INT", 0)},
				{typeof (int?), new DbTypeProperties(DbType.Int32, "INT", 0)},
				{typeof (uint), new DbTypeProperties(DbType.UInt32, "INT", 0u)},
				{typeof (uint?), new DbTypeProperties(DbType.UInt32, "INT", 0u)},

				{
					typeof (string),
					new DbTypeProperties(DbType.String, "NVARCHAR",
						"", DefaultStringFieldSize)
				},
				{typeof (float), new DbTypeProperties(DbType.Single, "REAL", 0f)},
				{typeof (float?), new DbTypeProperties(DbType.Single, "REAL", 0f)},
				{typeof (double), new DbTypeProperties(DbType.Double, "FLOAT", 0.0)},
				{typeof (double?), new DbTypeProperties(DbType.Double, "FLOAT", 0.0)},
				{
					typeof (decimal),
					new DbTypeProperties(DbType.Decimal, "DECIMAL", 0m,
						18, 6)
				},
				{
					typeof (decimal?),
					new DbTypeProperties(DbType.Decimal, "DECIMAL", 0m,
						18, 6)
				},

				// Other
				{typeof (DateTime), dbDateTime},
				{typeof (DateTime?), dbDateTime},
				{typeof (bool), new DbTypeProperties(DbType.Boolean, "BIT", false)},
				{typeof (bool?), new DbTypeProperties(DbType.Boolean, "BIT", false)},
				{typeof (short), new DbTypeProperties(DbType.Int16, "SMALLINT", (short) 0)},
				{typeof (short?), new DbTypeProperties(DbType.Int16, "SMALLINT", (short) 0)},
				{typeof (ushort), new DbTypeProperties(DbType.Int16, "SMALLINT", (ushort) 0)},
				{typeof (ushort?), new DbTypeProperties(DbType.Int16, "SMALLINT", (ushort) 0)},
				{typeof (long), new DbTypeProperties(DbType.Int64, "BIGINT", 0L)},
				{typeof (long?), new DbTypeProperties(DbType.Int64, "BIGINT", 0L)},
				{typeof (ulong), new DbTypeProperties(DbType.Int64, "BIGINT", 0UL)},
				{typeof (ulong?), new DbTypeProperties(DbType.Int64, "BIGINT", 0UL)},
				{typeof (byte), new DbTypeProperties(DbType.Byte, "TINYINT", (byte) 0)},
				{typeof (byte?), new DbTypeProperties(DbType.Byte, "TINYINT", (byte) 0)},
				{
					typeof (byte[]),
					new DbTypeProperties(DbType.Binary, "VARBINARY", new byte[0],
						DefaultBinaryFieldSize)
				},
				{
					typeof (Guid),
					new DbTypeProperties(DbType.Guid, "UNIQUEIDENTIFIER", Guid.Empty)
				},
				{typeof (Guid?), new DbTypeProperties(DbType.Guid, "UNIQUEIDENTIFIER", Guid.Empty)},
				{typeof (Enum), new DbTypeProperties(DbType.Int32, "INT", 0)},
				{typeof (TimeSpan), new DbTypeProperties(DbType.Int64, "BIGINT", TimeSpan.Zero, TimeSpanToLongConverter.Instance)},
				{typeof (TimeSpan?), new DbTypeProperties(DbType.Int64, "BIGINT", TimeSpan.Zero, TimeSpanToLongConverter.Instance)},
				{typeof (object), new DbTypeProperties(DbType.Object, "UNKNOWN", new object())}
			};

			return types;
		}

		public string Name
		{
			// Drops every "Provider" from the runtime class name; a class named ExampleProvider
			// gives "Example".
			get { return GetType().Name.Replace("Provider", ""); }
		}

		public bool UseTransactions
		{
			get { return _useTransactions; }
			set
			{
				_useTransactions = value;
				// need to reset because transaction flag is a part of connection string
				ConnectParams.CachedConnectionString = null;
			}
		}

		protected Dictionary<Type, DbTypeProperties> SupportedTypes
		{
			// Calls the virtual CreateSupportedTypes only once per instance.
			get { return _supportedTypes ?? (_supportedTypes = CreateSupportedTypes()); }
		}

		public virtual string IsNullFunction
		{
			get { return "ISNULL"; }
		}

		public ConnectParams ConnectParams
		{
			// Created by the subclass on first read; assigning null makes the next read create a
			// new one.
			get { return _connectParams ?? (_connectParams = CreateConnectParams()); }
			set { _connectParams = value; }
		}

		protected ConnectParams MasterConnectParams
		{
			// Builds a fresh object on each access rather than caching one.
			get { return CreateMasterConnectParams(); }
		}

		public abstract ConnectParams CreateConnectParams();

		protected abstract ConnectParams CreateMasterConnectParams();

		public virtual DateTime DbNow
		{
			get
			{
				// The first call costs one round trip (GetDbNow); later calls add the stored
				// offset to the local clock. Example: if the server clock is 5 s ahead, the offset
				// is +5 s and each later call returns local now plus 5 s without querying.
				if (_dbTimeOffset == TimeSpan.MinValue)
				{
					_dbTimeOffset = GetDbNow() - DateTime.Now;
				}
				return DateTime.Now + _dbTimeOffset;
			}
		}

		internal void ResetDbNow()
		{
			// Forces the next DbNow read to measure the server clock again.
			_dbTimeOffset = TimeSpan.MinValue;
		}

		public abstract string DbNowFunction { get; }

		public virtual IEnumerable<ITableInfo> GetTablesInfo()
		{
			return Enumerable.Empty<ITableInfo>();
		}

		public virtual Result CopyTable(ITableInfo tableInfo, DbProvider targetProvider)
		{
			return new Result();
		}

		public abstract IEnumerable<string> GetServers();

		public abstract IEnumerable<string> GetDatabases();

		public abstract IEnumerable<string> GetTables();

		public WormConnection GetConnection(ConnectParams connectParams = null)
		{
			// With no argument the provider's own parameters are used; ExecuteMasterNonQuery
			// passes MasterConnectParams instead.
			if (connectParams == null)
			{
				connectParams = ConnectParams;
			}
			if (connectParams == null || !connectParams.IsValid)
			{
				throw new WormException(Resource.Strings.ConnectParamsInvalid);
			}
			WormConnection connection = null;
			// Only with UseTransactions on and an ambient transaction present is a shared
			// connection reused; otherwise each call gets a new connection built from
			// connectParams, and the caller's using block owns it.
			if (UseTransactions)
			{
				Transaction transaction = Transaction.Current;
				if (transaction != null)
				{
					// The shared connection is always built from the provider's own ConnectParams,
					// not from the connectParams argument.
					connection = GetOrCreateTransConnection(transaction);
				}
			}
			if (connection == null)
			{
				var dbConnection = CreateUnderlyingConnection(connectParams);
				connection = new WormConnection(dbConnection, false);
			}
			return connection;
		}

		private WormConnection GetOrCreateTransConnection(Transaction transaction)
		{
			string transactionId = transaction.TransactionInformation.LocalIdentifier;
			WormConnection connection;
			// A second call inside the same transaction returns the connection created by the
			// first, so all its commands run on one enlisted connection.
			_connections.TryGetValue(transactionId, out connection);
			if (connection != null)
			{
				return connection;
			}
			// Subscribed only when the connection is first created, so the completion handler runs
			// once per transaction and removes the entry.
			transaction.TransactionCompleted += CurrentOnTransactionCompleted;
			var dbConnection = CreateUnderlyingConnection(ConnectParams);
			// The true flag marks this connection as transaction-owned; DropConnection disposes it
			// with Dispose(true) once the transaction ends.
			connection = new WormConnection(dbConnection, true);
			_connections.Add(transactionId, connection);
			connection.EnlistTransaction(transaction);
			return connection;
		}

		/// <summary>
		/// Collects one parameter per field, using the field's converted value read from the
		/// object, e.g. a TimeSpan field gives its long form if its FieldDef applies a converter.
		/// </summary>
		public static DbParameters CreateParameters<TObj>(IEnumerable<FieldDef> fields, TObj dbObject)
		{
			var parameters = new DbParameters();
			foreach (FieldDef field in fields)
			{
				object value = field.GetConvertValue(dbObject);
				parameters.Add(field, value);
			}
			return parameters;
		}

		protected abstract DbConnection CreateUnderlyingConnection(ConnectParams connectParams);
		public abstract DbCommand CreateCommand(WormConnection connection, string query);

		public abstract DbDataAdapter GetDataAdapter(DbCommand command);

		public abstract DbProvider CreateProvider(ConnectParams connectParams);

		/// <summary>
		/// Overload that turns each name/value pair into a provider parameter through the abstract
		/// CreateParameter; a null collection gives a command with no parameters.
		/// </summary>
		public DbCommand CreateCommand(WormConnection connection, string query,
			[CanBeNull] DbParameters parameters)
		{
			var command = CreateCommand(connection, query);
			if (parameters != null)
			{
				foreach (var parameter in parameters)
				{
					command.Parameters.Add(CreateParameter(parameter));
				}
			}
			return command;
		}

		/// <summary>
		/// Overload for a single ready-made parameter, used when only the identity value is bound.
		/// </summary>
		public DbCommand CreateCommand(WormConnection connection, string query,
			[CanBeNull] DbParameter parameter)
		{
			var command = CreateCommand(connection, query);
			if (parameter != null)
			{
				command.Parameters.Add(parameter);
			}
			return command;
		}

		public abstract DbParameter CreateParameter(FieldDef field, object value);

		public abstract DbParameter CreateParameter(KeyValuePair<string, TypedValue> parameter);

		public bool IsTypeSupported(Type type)
		{
			// Enums pass without a lookup because GetDbType maps them all to the Enum entry.
			if (type.IsEnum)
			{
				return true;
			}
			return SupportedTypes.ContainsKey(type);
		}

		/// <summary>
		/// Tries to open a connection and reports failure in the Result rather than throwing; any
		/// exception's message becomes an error.
		/// </summary>
		public Result CheckConnection()
		{
			var result = new Result();
			try
			{
				using (var connection = GetConnection())
				{
					// Polls every 10 ms while the connection is still connecting, then checks that
					// it ended up Open.
					while (connection.State == ConnectionState.Connecting)
					{
						Thread.Sleep(10);
					}
					if (connection.State != ConnectionState.Open)
					{
						result.AddError(Resource.Strings.ConnotOpenDbConnection);
					}
				}
			}
			catch (Exception e)
			{
				result.AddError(e.Message);
			}
			return result;
		}

		public abstract bool SchemaExists(TableAdapter adapter);

		public abstract Result CreateSchema(TableAdapter adapter);

		public abstract Result TransferFromSchema(string currentSchema, TableAdapter adapter);

		public abstract bool TableExists(TableAdapter adapter);

		public abstract bool TableExists(string tableName);

		public abstract bool FieldExists(TableAdapter adapter, string fieldDbName);

		public Result RenameTable(string oldTableName, TableAdapter adapter)
		{
			var result = new Result();
			// A bare name gets the adapter's schema: "Users" with schema "app" becomes
			// "app.Users"; a name that already contains a dot is left alone.
			if (!oldTableName.Contains('.') && !string.IsNullOrEmpty(adapter.TableSchema))
			{
				oldTableName = adapter.TableSchema + "." + oldTableName;
			}
			if (adapter.IsReadOnly)
			{
				return result.AddError(
					string.Format(Resource.Strings.TableIsReadOnly,
						adapter.TableName));
			}
			// A missing old table is not an error; the result stays empty and nothing runs.
			if (!TableExists(oldTableName))
			{
				return result;
			}
			// If the target already exists, nothing is renamed and only an info message is
			// returned.
			if (TableExists(adapter))
			{
				return result.AddInfo(
					string.Format(Resource.Strings.TableAlreadyExist, adapter.TableName));
			}
			try
			{
				string query = RenameTableQuery(adapter, oldTableName);
				// An empty query from the subclass means no rename is needed, so no command runs
				// and no info is added.
				if (!string.IsNullOrEmpty(query))
				{
					using (var connection = GetConnection())
					using (var command = CreateCommand(connection, query))
					{
						command.ExecuteNonQuery();
					}
					result.AddInfo(
						string.Format(Resource.Strings.TableRenamed, oldTableName,
							adapter.TableName));
				}
			}
			catch (Exception e)
			{
				result.AddError(e);
			}
			return result;
		}

		/// <summary>
		/// Runs whatever RenameFieldQuery returns; an empty query is a silent no-op, and a failing
		/// command becomes an error in the result.
		/// </summary>
		public Result RenameField([CanBeNull] TableAdapter adapter, string oldFieldName, string newFielName)
		{
			var result = new Result();

			try
			{
				string query = RenameFieldQuery(adapter, oldFieldName, newFielName);
				if (!string.IsNullOrEmpty(query))
				{
					using (var connection = GetConnection())
					using (var command = CreateCommand(connection, query))
					{
						command.ExecuteNonQuery();
					}
					result.AddInfo(
						string.Format(Resource.Strings.FieldRenamed, oldFieldName, newFielName));
				}
			}
			catch (Exception e)
			{
				result.AddError(e);
			}
			return result;
		}

		protected abstract string RenameTableQuery(TableAdapter adapter, string currentTableName);

		protected abstract string RenameFieldQuery(TableAdapter adapter, string oldFieldName,
			string newFieldName);

		public Result CreateTable(TableAdapter adapter)
		{
			var result = new Result();
			if (adapter.IsReadOnly)
			{
				return result.AddError(
					string.Format(Resource.Strings.TableIsReadOnly, adapter.TableName));
			}
			// Schema creation results are merged first so its messages appear even if the table
			// already exists.
			result = result + CreateSchema(adapter);
			if (TableExists(adapter))
			{
				// An existing table is brought up to date through AlterTable instead of being
				// created again.
				return result + AlterTable(adapter);
			}
			try
			{
				CreateTableInternal(adapter);
				result.AddInfo(string.Format(Resource.Strings.TableCreated,
					adapter.TableName));
			}
			catch (Exception e)
			{
				result.AddError(e);
			}
			return result;
		}

		protected abstract string CreateTableQuery([CanBeNull] TableAdapter adapter);
		protected abstract string SelectIdentityQuery(TableAdapter adapter);

		/// <summary>
		/// Runs CREATE TABLE and then each index query on the same connection; the index queries
		/// need the table to exist, so the order matters.
		/// </summary>
		protected virtual void CreateTableInternal([CanBeNull] TableAdapter adapter)
		{
			using (var connection = GetConnection())
			{
				using (
					var command = CreateCommand(connection, CreateTableQuery(adapter)))
				{
					command.ExecuteNonQuery();
				}
				foreach (string createIndexQuery in CreateIndexQueries(adapter))
				{
					using (var command = CreateCommand(connection, createIndexQuery))
					{
						command.ExecuteNonQuery();
					}
				}
			}
		}

		public Result AlterTable([CanBeNull] TableAdapter adapter)
		{
			// A read-only table gives an error and a missing table a warning; either stops the
			// alter before any query is built.
			Result result = TableExistsAndIsWritable(adapter);
			if (result.ErrorsAndWarnings.Any())
			{
				return result;
			}
			// CreateTableUpdateBatch receives the result too, so it can add its own messages while
			// the queries are being built.
			IEnumerable<string> queries = CreateTableUpdateBatch(adapter, result);
			ExecuteBatch(queries, result);
			return result;
		}

		protected abstract IEnumerable<string> CreateTableUpdateBatch(TableAdapter adapter,
			Result result);

		/// <summary>
		/// Runs each non-empty statement through ExecuteNonQuery, one connection per statement
		/// unless a transaction connection is shared. A failure is recorded and the next statement
		/// still runs, unless stopAfterError is set, in which case the rest are skipped.
		/// </summary>
		public void ExecuteBatch(IEnumerable<string> commands, Result result,
			bool stopAfterError = false)
		{
			foreach (string query in commands.Where(query => !string.IsNullOrEmpty(query)))
			{
				try
				{
					ExecuteNonQuery(query);
				}
				catch (Exception err)
				{
					result.AddError(err);
					if (stopAfterError)
					{
						return;
					}
				}
			}
		}

		public object ExecuteScalar(string query)
		{
			using (WormConnection connection = GetConnection())
			{
				using (DbCommand command = CreateCommand(connection, query))
				{
					return command.ExecuteScalar();
				}
			}
		}

		public int ExecuteNonQuery(string query)
		{
			using (WormConnection connection = GetConnection())
			{
				using (DbCommand command = CreateCommand(connection, query))
				{
					return command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Static helper working on an existing command; the reader is closed once the DataTable
		/// has loaded all rows.
		/// </summary>
		public static DataTable ExecuteDataTable(DbCommand command,
			CommandBehavior commandBehavior = CommandBehavior.Default, string tableName = "")
		{
			var dt = new DataTable(tableName);
			using (DbDataReader reader = command.ExecuteReader(commandBehavior))
			{
				dt.Load(reader);
			}
			return dt;
		}

		public Result DropTable([CanBeNull] TableAdapter adapter)
		{
			// Same checks as AlterTable: read-only gives an error, a missing table a warning, and
			// either one means nothing is dropped.
			Result result = TableExistsAndIsWritable(adapter);
			if (result.ErrorsAndWarnings.Any())
			{
				return result;
			}
			try
			{
				DropTableInternal(adapter);
				result.AddInfo(
					string.Format(Resource.Strings.TableDropped, adapter.TableName));
			}
			catch (Exception e)
			{
				result.AddError(e);
			}
			return result;
		}

		/// <summary>
		/// By-name variant; it checks only existence, so a missing table gives a warning and no
		/// drop.
		/// </summary>
		public Result DropTable(string tableName)
		{
			var result = new Result();
			if (!TableExists(tableName))
			{
				return result.AddWarning(
					string.Format(Resource.Strings.TableDoesntExist, tableName));
			}
			try
			{
				DropTableInternal(tableName);
				result.AddInfo(string.Format(Resource.Strings.TableDropped, tableName));
			}
			catch (Exception e)
			{
				result.AddError(e);
			}
			return result;
		}

		private Result TableExistsAndIsWritable(TableAdapter adapter)
		{
			var result = new Result();
			if (adapter.IsReadOnly)
			{
				result.AddError(
					string.Format(Resource.Strings.TableIsReadOnly, adapter.TableName));
			}
			if (!TableExists(adapter))
			{
				result.AddWarning(string.Format(Resource.Strings.TableDoesntExist,
					adapter.TableName));
			}
			return result;
		}

		protected virtual void DropTableInternal(TableAdapter adapter)
		{
			ExecuteNonQuery(DropTableQuery(adapter));
		}

		protected virtual void DropTableInternal(string tableName)
		{
			ExecuteNonQuery(DropTableQuery(tableName));
		}

		protected virtual string DropTableQuery(TableAdapter adapter)
		{
			return DropTableQuery(adapter.TableName);
		}

		protected virtual string DropTableQuery(string tableName)
		{
			// Example: "dbo.Users" becomes "DROP TABLE [dbo].[Users]".
			return "DROP TABLE " + ObjectName(tableName);
		}

		internal string JoinQuery(string type, string joinAlias, TableAdapter leftAdapter,
			string leftId, TableAdapter rightAdapter, string rightKey)
		{
			// Example: type "LEFT", alias "t1", left table "Orders", leftId "UserId", right table
			// "Users", rightKey "Id" give " LEFT JOIN [Orders] AS t1 ON t1.[UserId]=[Users].[Id]";
			// the alias is not bracketed.
			return string.Format(" {0} JOIN {1} AS {2} ON {2}.{3}={4}.{5}", type,
				ObjectName(leftAdapter.TableName), joinAlias, ObjectName(leftId),
				ObjectName(rightAdapter.TableName), ObjectName(rightKey));
		}

		internal static protected string JoinWhereQuery<TObj>(DbObjectSelector<TObj> selector)
			where TObj : DbObject<TObj>, new()
		{
			return selector.JoinText + WhereQuery(selector.PrefilteredWhereText);
		}

		internal static protected string WhereQuery([CanBeNull] string where)
		{
			// Null or empty filter text gives an empty string, so callers can always append the
			// result.
			if (!string.IsNullOrEmpty(where))
			{
				return " WHERE " + where;
			}
			return "";
		}

		internal static protected string OrderByQuery<TObj>(DbObjectSelector<TObj> selector)
			where TObj : DbObject<TObj>, new()
		{
			return OrderByQuery(selector.OrderByText);
		}

		private static string OrderByQuery([CanBeNull] string orderBy)
		{
			if (!string.IsNullOrEmpty(orderBy))
			{
				return " ORDER BY " + orderBy;
			}
			return "";
		}

		protected virtual string CreateFieldConstraint(TableAdapter adapter, FieldDef field)
		{
			// Example: field "Name" with default 0 gives " CONSTRAINT DF_Name_<hex> DEFAULT(0)",
			// the value rendered by FormatValue.
			return " CONSTRAINT " + DefaultValueConstraintName(adapter, field.DbName) +
				" DEFAULT(" + FormatValue(field.ConvertedDefaultValue) + ")";
		}

		protected virtual IEnumerable<string> CreateIndexQueries(TableAdapter adapter)
		{
			// Only unique or indexed fields get an index query; the sequence is lazy and is
			// enumerated by CreateTableInternal.
			return adapter.Fields.Where(field => field.IsUnique || field.IsIndexed)
				.Select(field => CreateIndexQuery(adapter, field));
		}

		protected virtual string CreateIndexQuery(TableAdapter adapter, FieldDef field)
		{
			// Example: unique field "Email" on table "Users" gives "CREATE UNIQUE INDEX [IX_Email]
			// ON [Users]([Email])"; the index name is built from the field name alone.
			return "CREATE " + (field.IsUnique ? "UNIQUE " : "") + "INDEX " +
				ObjectName("IX_" + field.DbName) + " ON " +
				ObjectName(adapter.TableName) + "(" + ObjectName(field.DbName) + ")";
		}

		protected IEnumerable<string> CreateDropIndexesQuery(TableAdapter adapter,
			string columnName)
		{
			// Yields nothing unless a subclass overrides GetFieldIndexes, whose base version
			// returns an empty sequence.
			return GetFieldIndexes(adapter, columnName)
				.Select(
					index =>
						"DROP INDEX " + ObjectName(adapter.TableName) + "." + ObjectName(index));
		}

		protected virtual IEnumerable<string> GetFieldIndexes(TableAdapter adapter,
			string columnName)
		{
			return Enumerable.Empty<string>();
		}

		internal protected virtual string InsertQuery(TableAdapter adapter)
		{
			var fieldsQuery = new StringBuilder();
			var valuesQuery = new StringBuilder();
			// Example: writable fields A and B on table "T" give "INSERT INTO [T] ([A],[B])
			// VALUES(@A,@B)".
			fieldsQuery.AppendFormat("INSERT INTO {0} (", ObjectName(adapter.TableName));
			GetQueryValuesPart(adapter.WritableFields, fieldsQuery, valuesQuery);
			fieldsQuery.AppendFormat(") VALUES({0})", valuesQuery);
			return fieldsQuery.ToString();
		}

		public virtual string DeleteRollbackQuery(TableAdapter adapter)
		{
			var fieldsQuery = new StringBuilder();
			var valuesQuery = new StringBuilder();
			string objectName = ObjectName(adapter.TableName);
			// IDENTITY_INSERT is switched on around the insert so the row can be written back with
			// its old identity value, then switched off again in the same batch.
			fieldsQuery.AppendFormat("SET IDENTITY_INSERT {0} ON;", objectName);
			fieldsQuery.AppendFormat("INSERT INTO {0} (", objectName);
			// Uses CreatableFields rather than WritableFields, so the column list here can differ
			// from InsertQuery's.
			GetQueryValuesPart(adapter.CreatableFields, fieldsQuery, valuesQuery);
			fieldsQuery.AppendFormat(") VALUES({0});", valuesQuery);
			fieldsQuery.AppendFormat("SET IDENTITY_INSERT {0} OFF;", objectName);
			return fieldsQuery.ToString();
		}

		private void GetQueryValuesPart(IEnumerable<FieldDef> fields, StringBuilder fieldsQuery,
			StringBuilder valuesQuery)
		{
			int insertFieldsCounter = 0;
			foreach (var field in fields)
			{
				// The counter only inserts commas between items; the first field gets none.
				if (insertFieldsCounter++ > 0)
				{
					fieldsQuery.Append(',');
					valuesQuery.Append(',');
				}
				fieldsQuery.Append(ObjectName(field.DbName));
				// A field with InsertText uses that text with the bracketed column name put in
				// {0}; others are bound to a parameter named after the column.
				valuesQuery.Append(string.IsNullOrEmpty(field.InsertText)
					? ParameterName(field.DbName)
					: CustomText(field.InsertText, field.DbName));
			}
		}

		internal protected virtual string UpdateQuery(TableAdapter adapter)
		{
			var query = new StringBuilder();
			query.AppendFormat("UPDATE {0} SET ", ObjectName(adapter.TableName));
			int updateFieldsCounter = 0;
			// Identity fields are never assigned; the WHERE clause is not part of this text and is
			// appended by callers via WhereIdQuery.
			foreach (var field in adapter.WritableFields)
			{
				if (field.IsIdentity)
				{
					continue;
				}
				if (updateFieldsCounter++ > 0)
				{
					query.Append(',');
				}
				query.Append(ObjectName(field.DbName));
				query.Append('=');
				query.Append(string.IsNullOrEmpty(field.UpdateText)
					? ParameterName(field.DbName)
					: CustomText(field.UpdateText, field.DbName));
			}
			return query.ToString();
		}

		internal protected virtual string SelectQuery(TableAdapter adapter)
		{
			var query = new StringBuilder();
			// {0} and {1} are left as placeholders: callers fill {0} with TopQuery output and {1}
			// with join, where and order text through string.Format.
			query.Append("SELECT{0} ");
			int fieldsCounter = 0;
			foreach (var field in adapter.Fields)
			{
				if (fieldsCounter++ > 0)
				{
					query.Append(',');
				}
				if (string.IsNullOrEmpty(field.SelectText))
				{
					query.Append(ObjectName(field.FullDbName));
				}
				else
				{
					// Example: SelectText "UPPER({0})" for field "Name" gives "UPPER([Name]) AS
					// [Name]".
					query.AppendFormat("{0} AS {1}", CustomText(field.SelectText, field.DbName),
						ObjectName(field.DbName));
				}
			}
			query.AppendFormat(" FROM {0}", ObjectName(adapter.TableName));
			query.Append("{1}");
			return query.ToString();
		}

		internal protected string CustomText(string customText, string fieldName)
		{
			// customText is a format string whose {0} receives the bracketed field name.
			return string.Format(customText, ObjectName(fieldName));
		}

		internal protected virtual string DeleteQuery(TableAdapter adapter)
		{
			return "DELETE FROM " + ObjectName(adapter.TableName);
		}

		protected virtual string TopQuery(int limit)
		{
			// int.MaxValue means no limit and yields an empty string; a limit of 1 gives " TOP 1".
			return limit != int.MaxValue ? " TOP " + limit : "";
		}

		public DbTypeProperties GetDbType(Type clrType)
		{
			// All enum types share the single Enum entry, so any enum maps to INT.
			if (clrType.IsEnum)
			{
				clrType = typeof (Enum);
			}
			DbTypeProperties dbTypeProperties;
			if (!SupportedTypes.TryGetValue(clrType, out dbTypeProperties))
			{
				// Unsupported types throw rather than returning a default mapping.
				throw new Exception(string.Format(Resource.Strings.TypeIsNotSupported, clrType));
			}
			return dbTypeProperties;
		}

		public DateTime GetDbNow()
		{
			return this.GetScalar<DateTime>(DbNowFunction);
		}

		public TVal GetScalar<TVal>(string function)
		{
			// Example: a function "COUNT(*)" gives the query "SELECT COUNT(*)"; no FROM clause is
			// added.
			string query = "SELECT " + function;
			return GetScalarInternal<TVal>(query, null);
		}

		public TVal GetScalar<TObj, TVal>(string function, DbObjectSelector<TObj> selector)
			where TObj : DbObject<TObj>, new()
		{
			string query = GetSelectValueQuery(function, selector);
			return GetScalarInternal<TVal>(query, selector.Parameters);
		}

		protected TVal GetScalarInternal<TVal>(string query, DbParameters parameters)
		{
			using (WormConnection connection = GetConnection())
			{
				using (DbCommand command = CreateCommand(connection, query, parameters))
				{
					// The single value returned is converted to TVal with the ChangeType
					// extension.
					return command.ExecuteScalar().ChangeType<TVal>();
				}
			}
		}

		public List<TVal> GetVector<TObj, TVal>(string function, DbObjectSelector<TObj> selector)
			where TObj : DbObject<TObj>, new()
		{
			string query = GetSelectValueQuery(function, selector);
			using (WormConnection connection = GetConnection())
			{
				using (DbCommand command = CreateCommand(connection, query, selector.Parameters))
				{
					var list = new List<TVal>();
					// Only the first column of each row is read; the list keeps the row order and
					// is empty when no rows match.
					using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
					{
						while (reader.Read())
						{
							list.Add(reader[0].ChangeType<TVal>());
						}
					}
					return list;
				}
			}
		}

		protected virtual string GetSelectValueQuery<TObj>(string function,
			DbObjectSelector<TObj> selector) where TObj : DbObject<TObj>, new()
		{
			// Example: limit 5, function "MAX([Id])", table "Users" give "SELECT TOP 5 MAX([Id])
			// FROM [Users] " followed by join and where text; no ORDER BY is added.
			return "SELECT" + TopQuery(selector.Limit) + " " + function + " FROM " +
				ObjectName(selector.Adapter.TableName) + " " + JoinWhereQuery(selector);
		}

		public string GetSelectQuery<TObj>(DbObjectSelector<TObj> selector,int? overrideLimit=null) where TObj : DbObject<TObj>, new()
		{
			// An explicit overrideLimit takes precedence over the selector's own limit;
			// LoadDbObject passes 1 to fetch a single row.
			return String.Format(selector.Adapter.SelectQuery, TopQuery(overrideLimit ?? selector.Limit), JoinWhereQuery(selector) + OrderByQuery(selector));
		}

		internal int DeleteDbObjects<TObj>(DbObjectSelector<TObj> selector)
			where TObj : DbObject<TObj>, new()
		{
			TableAdapter<TObj> adapter = selector.Adapter;
			using (WormConnection connection = GetConnection())
			{
				// Joins and filters from the selector are appended to the plain DELETE FROM; the
				// affected row count is returned.
				using (
					DbCommand command = CreateCommand(connection,
						adapter.DeleteQuery + JoinWhereQuery(selector), selector.Parameters))
				{
					return command.ExecuteNonQuery();
				}
			}
		}

		private static bool LoadDbObject<TObj>(TObj dbObject, TableAdapter adapter,
			DbCommand command)
		{
			// Returns false when no row matches; otherwise the first row is copied into the object
			// through SetFieldsOrdered. The columns arrive in the order SelectQuery listed them.
			using (DbDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
			{
				if (!reader.Read())
				{
					return false;
				}
				adapter.SetFieldsOrdered(dbObject, reader);
			}
			return true;
		}

		internal bool LoadDbObject<TObj>(TObj dbObject, DbObjectSelector<TObj> selector)
			where TObj : DbObject<TObj>, new()
		{
			string query = GetSelectQuery(selector, 1);
			using (WormConnection connection = GetConnection())
			{
				using (DbCommand command = CreateCommand(connection, query,
					selector.Parameters))
				{
					return LoadDbObject(dbObject, selector.Adapter, command);
				}
			}
		}

		internal bool LoadDbObject<TObj>(TObj dbObject) where TObj : IDbObject
		{
			TableAdapter adapter = dbObject.GetAdapter();

			// Fills the SELECT template with TOP 1 and the identity WHERE clause, binding the
			// object's current Id.
			string query = string.Format(adapter.SelectQuery,
				TopQuery(1),
				adapter.WhereIdQuery);
			using (WormConnection connection = GetConnection())
			{
				using (DbCommand command = CreateCommand(connection, query,
					CreateParameter(adapter.IdentityField, dbObject.Id)))
				{
					return LoadDbObject(dbObject, adapter, command);
				}
			}
		}

		internal void SaveDbObject<TObj>(TObj dbObject, Result result) where TObj : DbObject
		{
			// IsNew is tested before IsDeleted, so a new object is always inserted; a deleted one
			// is written back with DeleteRollback, and everything else is updated.
			if (dbObject.IsNew)
			{
				InsertDbObject(dbObject, result);
				return;
			}
			if (dbObject.IsDeleted)
			{
				DeleteRollback(dbObject, result);
				return;
			}
			UpdateDbObject(dbObject, result);
		}

		protected virtual void InsertDbObject<TObj>(TObj dbObject, Result result) where TObj : DbObject
		{
			TableAdapter adapter = dbObject.GetAdapter();
			using (WormConnection connection = GetConnection())
			{
				// The insert and the identity select run as one batch, so ExecuteScalar returns
				// the new row's id.
				using (
					DbCommand command = CreateCommand(connection,
						adapter.InsertQuery + SelectIdentityQuery(adapter),
						CreateParameters(adapter.InsertableFields, dbObject)))
				{
					int id = Convert.ToInt32(command.ExecuteScalar());
					// A ZeroId result is recorded as a failed insert and the object's Id is left
					// unchanged.
					if (id != DbObject.ZeroId)
					{
						dbObject.Id = id;
					}
					else
					{
						result.AddError("Inserting DbObject failed");
					}
				}
			}
		}

		protected virtual void UpdateDbObject<TObj>(TObj dbObject, Result result)
			where TObj : DbObject
		{
			TableAdapter adapter = dbObject.GetAdapter();
			var parameters = CreateParameters(adapter.UpdatableFields, dbObject);
			// The identity value is added after the updatable fields so the WHERE clause from
			// WhereIdQuery can bind it.
			parameters.Add(adapter.IdentityField, dbObject.Id);
			using (WormConnection connection = GetConnection())
			{
				using (
					DbCommand command = CreateCommand(connection,
						adapter.UpdateQuery + adapter.WhereIdQuery, parameters))
				{
					// Zero affected rows, e.g. when the id no longer exists, is recorded as an
					// error rather than thrown.
					if (command.ExecuteNonQuery() <= 0)
					{
						result.AddError("Updating DbObject failed");
					}
				}
			}
		}

		internal void DeleteDbObject(DbObject dbObject, Result result)
		{
			TableAdapter adapter = dbObject.GetAdapter();
			using (WormConnection connection = GetConnection())
			{
				using (
					DbCommand command = CreateCommand(connection,
						adapter.DeleteQuery + adapter.WhereIdQuery,
						CreateParameter(adapter.IdentityField, dbObject.Id)))
				{
					// The object is marked deleted only if a row was actually removed.
					if (command.ExecuteNonQuery() > 0)
					{
						dbObject.SetDeleted();
					}
					else
					{
						result.AddError("Deleting DbObject failed");
					}
				}
			}
		}

		public void DeleteRollback<T>(T dbObject, Result result) where T : DbObject
		{
			TableAdapter adapter = dbObject.GetAdapter();
			using (WormConnection connection = GetConnection())
			{
				using (
					DbCommand command = CreateCommand(connection,
						adapter.DeleteRollbackQuery + SelectIdentityQuery(adapter),
						CreateParameters(adapter.ClearableFields, dbObject)))
				{
					// The re-inserted row must come back with the same id it had before deletion;
					// any other value is recorded as an error.
					int id = Convert.ToInt32(command.ExecuteScalar());
					if (id != dbObject.Id)
					{
						result.AddError("ReInserting DbObject failed");
					}
				}
			}
		}

		public string[] DatabaseUpdateBatch(Result result)
		{
			// ToArray forces the lazy SelectMany to run now, so messages from each table's batch
			// are in result when this returns.
			return
				Factory.GetTableAdapters(this)
					.Where(adapter => !adapter.IsReadOnly)
					.SelectMany(adapter => TableUpdateBatch(adapter, result))
					.ToArray();
		}

		public IEnumerable<string> TableUpdateBatch(TableAdapter adapter, Result result)
		{
			// Read-only tables give an empty batch and are never altered.
			return adapter.IsReadOnly
				? Enumerable.Empty<string>()
				: CreateTableUpdateBatch(adapter, result);
		}

		public Result CreateDatabase(bool createTables = false)
		{
			var result = new Result();
			// An existing database is reported as info, not as an error.
			if (DatabaseExists())
			{
				result.AddInfo(
					string.Format(Resource.Strings.DatabaseAlreadyExist, ConnectParams.Database));
			}
			else
			{
				try
				{
					CreateDatabaseInternal();
					result.AddInfo(
						string.Format(Resource.Strings.DatabaseCreated, ConnectParams.Database));
				}
				catch (Exception e)
				{
					result.AddError(e);
				}
			}
			// Tables are created whenever asked, even if creating the database failed.
			if (createTables)
			{
				result = result + CreateTables();
			}
			return result;
		}

		protected virtual void CreateDatabaseInternal()
		{
			// Runs on the master connection parameters, because the target database does not exist
			// yet.
			ExecuteMasterNonQuery("CREATE DATABASE " + ObjectName(ConnectParams.Database));
		}

		public Result DropDatabase()
		{
			var result = new Result();
			if (!DatabaseExists())
			{
				// Returning early here also skips the cache clearing below.
				return result.AddWarning(
					string.Format(Resource.Strings.DatabaseDoesntExist, ConnectParams.Database));
			}
			try
			{
				DropDatabaseInternal();
				result.AddInfo(
					string.Format(Resource.Strings.DatabaseDropped, ConnectParams.Database));
			}
			catch (Exception e)
			{
				result.AddError(e);
			}
			// Caches are cleared after any drop attempt, whether it succeeded or failed.
			Factory.ClearCaches();
			return result;
		}

		protected virtual void DropDatabaseInternal()
		{
			ExecuteMasterNonQuery("DROP DATABASE " + ObjectName(ConnectParams.Database));
		}

		private void ExecuteMasterNonQuery(string query)
		{
			// Uses MasterConnectParams, a fresh object on each access, instead of the provider's
			// own ConnectParams.
			using (WormConnection connection = GetConnection(MasterConnectParams))
			{
				using (DbCommand command = CreateCommand(connection, query))
				{
					command.ExecuteNonQuery();
				}
			}
		}

		public abstract bool DatabaseExists();

		public Result RecreateDatabase(bool createTables = true)
		{
			// A missing database only produces a warning from the drop, so creation still runs.
			return DropDatabase() + CreateDatabase(createTables);
		}

		public Result CreateTables()
		{
			var result = new Result();
			// Read-only adapters are skipped, and results from all tables are merged into one.
			foreach (var adapter in Factory.GetTableAdapters(this))
			{
				if (adapter.IsReadOnly)
				{
					continue;
				}
				result = result + CreateTable(adapter);
			}
			return result;
		}

		public Result RecreateTables()
		{
			var result = new Result();
			foreach (var adapter in Factory.GetTableAdapters(this))
			{
				if (adapter.IsReadOnly)
				{
					continue;
				}
				result = result + RecreateTable(adapter);
			}
			return result;
		}

		public Result DropTables()
		{
			var result = new Result();
			foreach (var adapter in Factory.GetTableAdapters(this))
			{
				if (adapter.IsReadOnly)
				{
					continue;
				}
				result = result + DropTable(adapter);
			}
			return result;
		}

		public Result RecreateTable(TableAdapter adapter)
		{
			if (adapter.IsReadOnly)
			{
				return new Result().AddError(
					string.Format(Resource.Strings.TableIsReadOnly, adapter.TableName));
			}
			// Drop and create both run; a missing table only gives a warning from DropTable, so
			// the table is still created.
			return (DropTable(adapter) + CreateTable(adapter));
		}

		/// <summary>
		/// Same per-parameter conversion as the CreateCommand overload, applied to a command that
		/// already exists.
		/// </summary>
		protected void AddParameters(DbCommand command, [CanBeNull] DbParameters parameters)
		{
			if (parameters == null)
				return;
			foreach (var parameter in parameters)
			{
				command.Parameters.Add(CreateParameter(parameter));
			}
		}

		public virtual string ObjectName(string name)
		{
			// Each dot-separated part is bracketed: "dbo.Users" becomes "[dbo].[Users]".
			return "[" + name.Replace(".", "].[") + "]";
		}

		public virtual string StripObjectName(string name)
		{
			// Reverses ObjectName: "[dbo].[Users]" becomes "dbo.Users".
			return name.Replace("].[", ".").Trim('[', ']');
		}

		public virtual string ParameterName(string name)
		{
			// Example: "Name" becomes "@Name" with the default prefix.
			return ParameterPrefix + name;
		}

		public virtual char ParameterPrefix
		{
			get { return '@'; }
		}

		protected static string PrimaryKeyName(TableAdapter adapter)
		{
			// Dots become underscores: "dbo.Users" gives "PK_dbo_Users".
			return "PK_" + adapter.TableName.Replace('.', '_');
		}

		protected static string DefaultValueConstraintName(TableAdapter adapter, string fieldName)
		{
			// The lower-cased table and field names are hashed, and the hash is written in hex
			// after the field name, e.g. "DF_Name_" followed by the hex digits.
			int hashCode = (adapter.TableName + fieldName).ToLower().GetHashCode();
			return string.Format("DF_{0}_{1:x}", fieldName, hashCode);
		}

		/// <summary>
		/// Puts literal values in place of parameter names in a filter text. Only the first
		/// occurrence of each name is replaced, in the order the parameters are enumerated; null or
		/// empty text is returned unchanged.
		/// </summary>
		public string FormatWhere(string whereText, DbParameters parameters)
		{
			if (string.IsNullOrEmpty(whereText))
			{
				return whereText;
			}
			foreach (var parameter in parameters)
			{
				string name = ParameterName(parameter.Key);
				whereText = whereText.ReplaceFirst(name, FormatValue(parameter.Value.Value));
			}
			return whereText;
		}

		public virtual string FormatValue([CanBeNull] object value)
		{
			if (value == null)
			{
				return "NULL";
			}
			if (value is string || value is Type)
			{
				// Strings and Type values are quoted, with inner quotes doubled, so it's becomes
				// 'it''s'.
				return "'" + value.ToString().Replace("'", "''") + "'";
			}
			if (value is DateTime)
			{
				// Invariant general date and time, then milliseconds, or seven fractional digits
				// when UsePreciseDateTime is set.
				return string.Format(DateTimeFormatInfo.InvariantInfo,
					UsePreciseDateTime ? "'{0}.{0:fffffff}'" : "'{0}.{0:fff}'", value);
			}
			if (value is Guid)
			{
				return "'" + value + "'";
			}
			if (value is bool)
			{
				return ((bool) value) ? "1" : "0";
			}
			if (value is double || value is decimal)
			{
				// A culture that uses a comma decimal separator would give "1,5"; the comma is
				// turned into a dot so the literal reads 1.5.
				return value.ToString().Replace(',', '.');
			}
			if (value is Enum)
			{
				// Enums are written as their integer value, matching the INT mapping.
				return Convert.ToInt32(value).ToString();
			}
			if (value is byte[])
			{
				// Byte arrays become a hex literal prefixed with 0x.
				return "0x" + ((byte[]) value).ToHexString();
			}
			return value.ToString();
		}

		protected static void FormatSizeAndScale(FieldDef field, StringBuilder q)
		{
			// Example: size 18, scale 6 gives "(18,6)"; size 40, no scale gives "(40)"; scale 2
			// with no size gives "(0,2)"; if both are negative, nothing is appended.
			if (field.Size >= 0 || field.Scale >= 0)
			{
				q.Append('(');
				q.Append(field.Size >= 0 ? field.Size : 0);
				if (field.Scale >= 0)
				{
					q.Append(',').Append(field.Scale);
				}
				q.Append(')');
			}
		}

		protected string CreateUpdateNullValueQuery(TableAdapter adapter, FieldDef field)
		{
			object defaultValue;
			// Picks the value written into NULL cells: the fixed DateTime default for DateTime
			// fields, and for strings either a name from GetUniqueName (unique fields) or an empty
			// string. Any other type gets the field's converted default.
			if (field.Type == typeof (DateTime))
			{
				defaultValue = DefaultNotNullDbDateTime;
			}
			else if (field.Type == typeof (string))
			{
				defaultValue = field.IsUnique ? field.DbName.GetUniqueName() : "";
			}
			else
			{
				defaultValue = field.ConvertedDefaultValue;
			}
			// Example: table "Users", field "Age", default 0 give "UPDATE [Users] SET [Age] = 0
			// WHERE [Age] IS NULL".
			return string.Format("UPDATE {0} SET {1} = {2} WHERE {1} IS NULL",
				ObjectName(adapter.TableName), ObjectName(field.DbName), FormatValue(defaultValue));
		}

		public virtual Result CopyDatabaseTo(DbProvider target)
		{
			return new Result();
		}

		private void CurrentOnTransactionCompleted(object sender, TransactionEventArgs e)
		{
			// Fires when the ambient transaction commits or aborts; its local identifier is the
			// same key GetOrCreateTransConnection stored.
			DropConnection(e.Transaction.TransactionInformation.LocalIdentifier);
		}

		private void DropConnection(string identifier)
		{
			WormConnection connection;
			_connections.TryGetValue(identifier, out connection);
			// No entry means no shared connection was created for this transaction, so there is
			// nothing to dispose.
			if (connection == null)
			{
				return;
			}
			connection.Dispose(true);
			_connections.Remove(identifier);
		}

		public virtual TransactionScope CreateTransactionScope(
			TransactionScopeOption option = TransactionScopeOption.RequiresNew,
			System.Transactions.IsolationLevel isolationLevel = System.Transactions.IsolationLevel.ReadUncommitted)
		{
			// TransactionScope caps its timeout at TransactionManager.MaximumTimeout, so the
			// maximum is raised to TransactionTimeout minutes first and then used as the scope's
			// timeout.
			ConfigureTransactionTimeout(TimeSpan.FromMinutes(TransactionTimeout));
			var transactionTimeout = TransactionManager.MaximumTimeout;
			return new TransactionScope(option, new TransactionOptions
			{
				IsolationLevel = isolationLevel,
				Timeout = transactionTimeout
			});
		}

		private void ConfigureTransactionTimeout(TimeSpan value)
		{
			// The property is read before the private fields are set, so its own first-read
			// initialization runs before, not after, the values written below.
			_ = TransactionManager.MaximumTimeout;
			SetTransactionManagerField("_cachedMaxTimeout", true);
			SetTransactionManagerField("_maximumTimeout", value);
		}

		private void SetTransactionManagerField(string fieldName, object value)
		{
			// Writes a private static field of TransactionManager by name through reflection; if
			// no such field exists, GetField returns null and the ?. skips the write, leaving the
			// limit as it was.
			typeof (TransactionManager)
				.GetField(fieldName, BindingFlags.Static | BindingFlags.NonPublic)
				?.SetValue(null, value);
		}

		public override string ToString()
		{
			// Combines the runtime class name with the connection parameters' text, e.g.
			// "ExampleProvider: " followed by ConnectParams.
			return GetType().Name + ": " + ConnectParams;
		}
	}
}
