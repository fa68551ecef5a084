/*
 * Implements the MySQL back-end of the mapping layer's provider. It maps CLR types to MySQL column
 * types, builds MySqlConnection commands, and answers existence checks with SHOW DATABASES, SHOW
 * TABLES and SHOW COLUMNS. Schema operations do nothing, because ObjectName folds any dotted
 * prefix into a single quoted name. CreateTableUpdateBatch reads the live columns through the
 * nested ColumnInfo and tests each against its FieldDef with Match. It then emits DROP, ADD and
 * MODIFY statements built by the same CreateField, AddDbType and GetRealDbType helpers that CREATE
 * TABLE uses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;
using Worm.Core;
using Worm.Resource;

namespace Worm.Provider
{
	public sealed class MySqlProvider : DbProvider
	{
		/// <summary>
		/// One row of SHOW COLUMNS output, with the Type text split into base type name, size and
		/// precision so it can be compared with a FieldDef.
		/// </summary>
		private sealed class ColumnInfo
		{
			public string Name { get; private set; }

			public string Type { get; private set; }

			public string Null { get; private set; }

			public string Key { get; private set; }

			public object Default { get; private set; }

			public string Extra { get; private set; }

			public int Size { get; private set; }

			public int Prec { get; private set; }

			public bool IsNullable
			{
				get { return Null == "YES"; }
			}

			/// <summary>
			/// A primary-key column counts as identity; the Extra column is not consulted here.
			/// </summary>
			public bool IsIdentity
			{
				get { return Key == "PRI"; }
			}

			public bool IsUnique
			{
				get { return Key == "UNI"; }
			}

			public bool IsIndexed
			{
				// Any non-empty Key means the column takes part in some index, so a unique or
				// primary key also counts.
				get { return !string.IsNullOrEmpty(Key); }
			}

			/// <summary>
			/// Yields rows lazily, and the connection, command and reader stay open until
			/// enumeration ends or the enumerator is disposed; CreateTableUpdateBatch materialises
			/// the rows with ToArray.
			/// </summary>
			public static IEnumerable<ColumnInfo> Load([NotNull] TableAdapter adapter)
			{
				DbProvider provider = adapter.Provider;
				using (WormConnection connection = adapter.Provider.GetConnection(null))
				using (DbCommand command = provider.CreateCommand(connection, "SHOW COLUMNS FROM " + provider.ObjectName(adapter.TableName)))
				using (DbDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
				{
					while (reader.Read())
					{
						object def = reader["Default"];
						string info = (string)reader["Type"];
						// For example, 'decimal(18,6)' gives Type decimal, Size 18 and Prec 6,
						// while 'int(11) unsigned' gives Type int unsigned and Size 11, with no Prec.
						var parsed = __typeRegex.Match(info).Groups;
						var type = parsed["Type"].Value;
						// MySQL reports NVARCHAR columns as varchar, so the name is mapped back to
						// compare equal with the NVARCHAR type declared for String.
						if (String.Equals(type, "varchar", StringComparison.InvariantCultureIgnoreCase))
							type = "nvarchar";
						if (info.IndexOf("unsigned", StringComparison.OrdinalIgnoreCase) >= 0)
							type += " unsigned";
						var c = new ColumnInfo
						{
							Name = (string)reader["Field"],
							Type = type,
							Size = ToInt32(parsed["Size"].Value),
							Prec = ToInt32(parsed["Prec"].Value),
							Null = (string)reader["Null"],
							Key = (string)reader["Key"],
							Default = def is DBNull ? null : def,
							Extra = (string)reader["Extra"],
						};
						yield return c;
					}
				}
			}

			/// <summary>
			/// A group that did not match yields an empty string, which becomes 0.
			/// </summary>
			private static int ToInt32(string value)
			{
				return String.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
			}

			/// <summary>
			/// Returns true only when the live column already has the type, nullability,
			/// uniqueness, identity, indexing and size the field asks for; a false result makes
			/// CreateTableUpdateBatch issue a MODIFY for the column.
			/// </summary>
			public bool Match([NotNull] FieldDef field)
			{
				string realType = GetRealDbType(field);
				if (!StringComparer.InvariantCultureIgnoreCase.Equals(Type, realType))
					return false;
				if (IsNullable != field.IsNullable)
					return false;
				if (IsUnique != field.IsUnique)
					return false;
				if (IsIdentity != field.IsIdentity)
					return false;
				// Only a missing requested index fails the check; an index the field does not ask
				// for is tolerated.
				if (!IsIndexed && field.IsIndexed && !IsUnique && !IsIdentity)
					return false;
				// Despite its name, matchSize becomes true when the sizes differ, and that rejects
				// the column.
				bool matchSize = false;
				if (Type.EndsWith("char", StringComparison.OrdinalIgnoreCase) || Type.Equals("datetime", StringComparison.OrdinalIgnoreCase) ||
					Type.EndsWith("binary", StringComparison.OrdinalIgnoreCase))
				{
					// Size is parsed from digits only, so this check runs for every char, binary
					// and datetime type; for example, char(36) passes against a field of Size 36,
					// and datetime(3) passes only against Size 3.
					if (Size >= 0 || field.Size <= MaxFieldLength)
						matchSize = Size != field.Size;
				}
				else if (Type.Equals("decimal", StringComparison.OrdinalIgnoreCase))
				{
					// Precision and scale must both agree: decimal(18,6) matches a field with Size
					// 18 and Scale 6.
					matchSize = Size != field.Size || Prec != field.Scale;
				}
				if (matchSize)
					return false;
				return true;
			}

			/// <summary>
			/// Takes the leading word as Type and an optional '(Size)' or '(Size,Prec)' after it;
			/// any trailing text such as 'unsigned' is ignored.
			/// </summary>
			private static readonly System.Text.RegularExpressions.Regex __typeRegex = new System.Text.RegularExpressions.Regex(@"(?<Type>\w+)(?:\((?<Size>\d+)(?:,(?<Prec>\d+))?\))?", System.Text.RegularExpressions.RegexOptions.Compiled);
		}

		/// <summary>
		/// Above this size, GetRealDbType turns String fields into LONGTEXT and byte-array fields
		/// into LONGBLOB.
		/// </summary>
		private const int MaxFieldLength = 20000;
		/// <summary>
		/// Filled on the first read of DbNowFunction.
		/// </summary>
		private string _dbNowFunction;

		/// <summary>
		/// Nullable and non-nullable forms get identical entries. Guid is stored as CHAR text
		/// through GuidToStringConverter, and TimeSpan as BIGINT through its converter.
		/// </summary>
		protected override Dictionary<Type, DbTypeProperties> CreateSupportedTypes()
		{
			// The same 6-or-3 choice appears in DbNowFunction, so stored DATETIME values and NOW()
			// use matching fractional precision.
			var datetime = new DbTypeProperties((int)DbType.DateTime, "DATETIME", DefaultNotNullDbDateTime, UsePreciseDateTime ? 6 : 3);
			return new Dictionary<Type, DbTypeProperties> {
				{typeof (Int32), new DbTypeProperties((int)DbType.Int32, "INT", 0, Worm.BigIntToIntConverter.Instance)},
				{typeof (Int32?), new DbTypeProperties((int)DbType.Int32, "INT", 0, Worm.BigIntToIntConverter.Instance)},
				{typeof (UInt32), new DbTypeProperties((int)DbType.UInt32, "INT UNSIGNED", 0U)},
				{typeof (UInt32?), new DbTypeProperties((int)DbType.UInt32, "INT UNSIGNED", 0U)},
				{typeof (String), new DbTypeProperties((int)DbType.String, "NVARCHAR", "", DefaultStringFieldSize)},
				{typeof (Single), new DbTypeProperties((int)DbType.Single, "FLOAT", 0f)},
				{typeof (Single?), new DbTypeProperties((int)DbType.Single, "FLOAT", 0f)},
				{typeof (Double), new DbTypeProperties((int)DbType.Double, "DOUBLE", 0.0)},
				{typeof (Double?), new DbTypeProperties((int)DbType.Double, "DOUBLE", 0.0)},
				{typeof (Decimal), new DbTypeProperties((int)DbType.Decimal, "DECIMAL", 0m, 18, 6)},
				{typeof (Decimal?), new DbTypeProperties((int)DbType.Decimal, "DECIMAL", 0m, 18, 6)},
				{typeof (DateTime), datetime},
				{typeof (DateTime?), datetime},
				{typeof (Boolean), new DbTypeProperties((int)DbType.Boolean, "TINYINT", false, 1)},
				{typeof (Boolean?), new DbTypeProperties((int)DbType.Boolean, "TINYINT", false, 1)},
				{typeof (Int16), new DbTypeProperties((int)DbType.Int16, "SMALLINT", (short)0)},
				{typeof (Int16?), new DbTypeProperties((int)DbType.Int16, "SMALLINT", (short)0)},
				{typeof (UInt16), new DbTypeProperties((int)DbType.Int16, "SMALLINT UNSIGNED", (ushort)0)},
				{typeof (UInt16?), new DbTypeProperties((int)DbType.Int16, "SMALLINT UNSIGNED", (ushort)0)},
				{typeof (Int64), new DbTypeProperties((int)DbType.Int64, "BIGINT", 0L)},
				{typeof (Int64?), new DbTypeProperties((int)DbType.Int64, "BIGINT", 0L)},
				{typeof (UInt64), new DbTypeProperties((int)DbType.Int64, "BIGINT", 0UL)},
				{typeof (UInt64?), new DbTypeProperties((int)DbType.Int64, "BIGINT", 0UL)},
				{typeof (Byte), new DbTypeProperties((int)DbType.Byte, "TINYINT UNSIGNED", (byte)0)},
				{typeof (Byte?), new DbTypeProperties((int)DbType.Byte, "TINYINT UNSIGNED", (byte)0)},
				{typeof (SByte), new DbTypeProperties((int)DbType.Byte, "TINYINT", (sbyte)0)},
				{typeof (SByte?), new DbTypeProperties((int)DbType.Byte, "TINYINT", (sbyte)0)},
				{typeof (Byte[]), new DbTypeProperties((int)DbType.Binary, "VARBINARY", new byte[0], DefaultBinaryFieldSize)},
				{typeof (Guid), new DbTypeProperties((int)DbType.Guid, "CHAR", Guid.Empty, 36, -1, GuidToStringConverter.Instance)},
				{typeof (Guid?), new DbTypeProperties((int)DbType.Guid, "CHAR", Guid.Empty, 36, -1, GuidToStringConverter.Instance)},
				{typeof (Enum), new DbTypeProperties((int)DbType.Int32, "INT", 0)},
				{typeof (TimeSpan), new DbTypeProperties((int)DbType.Int64, "BIGINT", TimeSpan.Zero, Worm.TimeSpanToLongConverter.Instance)},
				{typeof (TimeSpan?), new DbTypeProperties((int)DbType.Int64, "BIGINT", TimeSpan.Zero, Worm.TimeSpanToLongConverter.Instance)},
				{typeof (Object), new DbTypeProperties((int)DbType.Object, "UNKNOWN", new object())},
			};
		}

		public MySqlProvider(string connectionString)
		{
			ConnectParams.ConnectionString = connectionString;
		}

		public MySqlProvider([NotNull] MySqlParams connectParams) : this(connectParams.ConnectionString)
		{
		}

		public MySqlProvider(string server, string database, string user = null, string password = null)
			: base(server, database, user, password)
		{
		}

		public override string IsNullFunction
		{
			get { return "IFNULL"; }
		}

		public override string DbNowFunction
		{
			// Built once per instance, so a later change to UsePreciseDateTime does not alter the
			// cached text; with precise time the text is NOW(6).
			get { return _dbNowFunction ?? (_dbNowFunction = $"NOW({(UsePreciseDateTime ? 6 : 3)})"); }
		}

		/// <summary>
		/// Always yields an empty sequence.
		/// </summary>
		public override IEnumerable<string> GetServers()
		{
			yield break;
		}

		/// <summary>
		/// Always yields an empty sequence.
		/// </summary>
		public override IEnumerable<string> GetDatabases()
		{
			yield break;
		}

		/// <summary>
		/// Connects through the master parameters, which point at the mysql database, so the check
		/// works while the target database does not exist; any returned row means the name was
		/// found.
		/// </summary>
		public override bool DatabaseExists()
		{
			bool exists;
			using (WormConnection connection = GetConnection(MasterConnectParams))
			{
				string queryText = "SHOW DATABASES LIKE '" + EscapeLiteral(ConnectParams.Database) + "'";
				using (DbCommand command = CreateCommand(connection, queryText))
					exists = command.ExecuteScalar() != null;
			}
			return exists;
		}

		/// <summary>
		/// Backslashes are doubled before quotes, so it's becomes it''s and a\b becomes a\\b inside
		/// a single-quoted literal; null stays null.
		/// </summary>
		private static string EscapeLiteral(string value)
		{
			return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
		}

		protected override DbConnection CreateUnderlyingConnection(ConnectParams connectParams)
		{
			return new MySqlConnection(connectParams.ConnectionString);
		}

		public override DbCommand CreateCommand(WormConnection connection, string query)
		{
			// The WormConnection must wrap a MySqlConnection, or the cast throws; every command
			// gets the provider's CommandTimeout.
			return new MySqlCommand(query, (MySqlConnection)connection.Connection) { CommandTimeout = CommandTimeout };
		}

		public override DbParameter CreateParameter([NotNull] FieldDef field, object value)
		{
			// A null value is sent as DBNull.Value, and the DbType comes from the field's type
			// properties.
			return new MySqlParameter(field.DbName, value ?? DBNull.Value)
				   {
					   DbType = (DbType)field.DbTypeProp.DbType,
				   };
		}

		public override DbParameter CreateParameter(KeyValuePair<string, TypedValue> parameter)
		{
			// The DbType is looked up from the value's CLR type through GetDbType.
			return new MySqlParameter(parameter.Key, parameter.Value.Value ?? DBNull.Value)
				   {
					   DbType = (DbType)GetDbType(parameter.Value.Type).DbType,
				   };
		}

		/// <summary>
		/// Table names carry no schema here, so a schema always counts as existing.
		/// </summary>
		public override bool SchemaExists(TableAdapter adapter)
		{
			return true;
		}

		public override Result CreateSchema(TableAdapter adapter)
		{
			return null;
		}

		/// <summary>
		/// Nothing is transferred; only a warning is reported.
		/// </summary>
		public override Result TransferFromSchema(string currentSchema, TableAdapter adapter)
		{
			return new Result().AddWarning("MySqlProvider", "Schemas not supported");
		}

		public override bool TableExists([NotNull] TableAdapter adapter)
		{
			// MySql not supports schema
			return TableExists(adapter.TableName);
		}

		/// <summary>
		/// ObjectName and then StripObjectName turn 'a.b' into `a_b` and then a_b, the bare form
		/// that SHOW TABLES lists.
		/// </summary>
		public override bool TableExists(string tableName)
		{
			string commandText = "SHOW TABLES LIKE '" + EscapeLiteral(StripObjectName(ObjectName(tableName))) + "'";

			using (WormConnection c = GetConnection(null))
			using (DbCommand command = CreateCommand(c, commandText))
				return command.ExecuteScalar() != null;
		}

		public override bool FieldExists(TableAdapter adapter, string fieldDbName)
		{
			// The table stays quoted in the FROM clause, while the column pattern is stripped to
			// the bare name that SHOW COLUMNS lists.
			string commandText = "SHOW COLUMNS FROM " + ObjectName(adapter.TableName) + " LIKE '" + EscapeLiteral(StripObjectName(ObjectName(fieldDbName))) + "'";

			using (WormConnection c = GetConnection(null))
			using (DbCommand command = CreateCommand(c, commandText))
				return command.ExecuteScalar() != null;
		}

		public override ConnectParams CreateConnectParams()
		{
			return new MySqlParams();
		}

		protected override ConnectParams CreateMasterConnectParams()
		{
			// Copies the current parameters but targets the mysql database, which DatabaseExists
			// connects through.
			return new MySqlParams(ConnectParams) { Database = "mysql" };
		}

		protected override string RenameTableQuery(TableAdapter adapter, string currentTableName)
		{
			// Both names are quoted through ObjectName, which folds a schema prefix into the name.
			return "RENAME TABLE " + ObjectName(currentTableName) + " TO " + ObjectName(adapter.TableName);
		}

		protected override string RenameFieldQuery(TableAdapter adapter, string oldFieldName, string newFieldName)
		{
			// CHANGE COLUMN needs the column type, so the field is found by its new name and its
			// type and size are appended.
			FieldDef field = adapter.GetFieldDefByDbName(newFieldName);
			var q = new StringBuilder();
			q.Append("ALTER TABLE ").Append(ObjectName(adapter.TableName));
			q.Append(" CHANGE COLUMN ").Append(ObjectName(oldFieldName));
			q.Append(' ').Append(ObjectName(newFieldName)).Append(' ');
			AddDbType(field, q);
			return q.ToString();
		}

		protected override string CreateTableQuery([NotNull] TableAdapter adapter)
		{
			var q = new StringBuilder();
			// Fields are joined with commas; k skips the comma before the first one.
			q.AppendFormat("CREATE TABLE {0} (", ObjectName(adapter.TableName));
			int k = 0;
			foreach (FieldDef field in adapter.CreatableFields)
			{
				if (k++ > 0)
					q.Append(',');
				q.Append(CreateField(field));
			}
			// The character set and collation are fixed here rather than taken from server
			// defaults.
			q.Append(") DEFAULT CHARACTER SET utf8 COLLATE utf8_general_ci");
			return q.ToString();
		}

		/// <summary>
		/// Produces a column definition of name, type, NULL or NOT NULL, plus AUTO_INCREMENT
		/// PRIMARY KEY for identity fields. CREATE TABLE and the ADD and MODIFY statements all
		/// share it.
		/// </summary>
		private string CreateField([NotNull] FieldDef field)
		{
			var query = new StringBuilder();
			query.Append(ObjectName(field.DbName)).Append(' ');
			AddDbType(field, query);
			query.Append(field.IsNullable ? " NULL" : " NOT NULL");
			if (field.IsIdentity)
				query.Append(" AUTO_INCREMENT PRIMARY KEY");
			return query.ToString();
		}

		private static void AddDbType(FieldDef field, StringBuilder q)
		{
			string realDbType = GetRealDbType(field);
			q.Append(realDbType);
			// LONGTEXT and LONGBLOB take no length, so size and scale are appended only for other
			// types.
			if (!realDbType.Equals("LONGTEXT", StringComparison.OrdinalIgnoreCase) && !realDbType.Equals("LONGBLOB", StringComparison.OrdinalIgnoreCase))
				FormatSizeAndScale(field, q);
		}

		/// <summary>
		/// A String field with Size 30000 becomes LONGTEXT, while Size 20000 keeps the mapped
		/// SqlType; other DbTypes ignore the size.
		/// </summary>
		private static string GetRealDbType(FieldDef field)
		{
			if (field.Size > MaxFieldLength)
			{
				if (field.DbTypeProp.DbType == (int)DbType.String)
					return "LONGTEXT";
				if (field.DbTypeProp.DbType == (int)DbType.Binary)
					return "LONGBLOB";
			}
			return field.DbTypeProp.SqlType;
		}

		protected override string SelectIdentityQuery(TableAdapter adapter)
		{
			// The leading semicolon lets this follow an INSERT in the same command text and return
			// the generated key.
			return "; SELECT LAST_INSERT_ID()";
		}

		/// <summary>
		/// Returns the ALTER statements that bring an existing table in line with the adapter's
		/// creatable fields and logs each step into result. Names are compared case-insensitively.
		/// </summary>
		protected override IEnumerable<string> CreateTableUpdateBatch(TableAdapter adapter, Result result)
		{
			var strcmp = StringComparer.InvariantCultureIgnoreCase;
			var updateList = new List<string>();
			ColumnInfo[] existingFields;
			try
			{
				existingFields = ColumnInfo.Load(adapter).ToArray();
			}
			catch (MySqlException ex) when (ex.ErrorCode == unchecked((int)0x80004005))
			{
				result.AddInfo(String.Format(Strings.TableDoesntExist, adapter.TableName));
				existingFields = new ColumnInfo[0];
			}
			FieldDef[] targetFields = adapter.CreatableFields;

			// Columns in the database that no target field names are dropped.
			var removedFields = existingFields.Where(c => ! Array.Exists(targetFields, (FieldDef f) => strcmp.Equals(f.DbName, c.Name)));
			foreach (ColumnInfo column in removedFields)
			{
				result.AddInfo(String.Format(Strings.TableFieldRemoving, column.Name, adapter.TableName));
				updateList.Add("ALTER TABLE " + ObjectName(adapter.TableName) + " DROP COLUMN " + ObjectName(column.Name));
			}

			// Target fields with no column get an ADD, followed by an index query when they are
			// unique or indexed.
			var addedFields = targetFields.Where(f => ! Array.Exists(existingFields, (ColumnInfo c) => strcmp.Equals(c.Name, f.DbName)));
			foreach (FieldDef field in addedFields)
			{
				result.AddInfo(String.Format(Strings.TableFieldAdding, field.DbName, adapter.TableName));
				updateList.Add("ALTER TABLE " + ObjectName(adapter.TableName) + " ADD " + CreateField(field));
				if (field.IsUnique || field.IsIndexed)
					updateList.Add(CreateIndexQuery(adapter, field));
			}

			// Only fields that have a column in the pre-change snapshot are checked, so fields
			// just added are not also modified.
			foreach (FieldDef field in targetFields)
			{
				// SingleOrDefault throws if two existing columns differ only by case.
				ColumnInfo col = existingFields.SingleOrDefault(c => strcmp.Equals(c.Name, field.DbName));
				if (col != null && !col.Match(field))
				{
					result.AddInfo(String.Format(Strings.TableFieldUpdating, field.DbName, adapter.TableName));
					// Indexes on the column are dropped before the MODIFY; identity fields skip
					// this step.
					if (!field.IsIdentity)
						updateList.AddRange(CreateDropIndexesQuery(adapter, field.DbName));
					// Null values are filled in first, so existing NULL rows do not conflict when
					// the column becomes NOT NULL.
					if (!field.IsNullable && col.IsNullable)
						updateList.Add(CreateUpdateNullValueQuery(adapter, field));
					updateList.Add("ALTER TABLE " + ObjectName(adapter.TableName) + " MODIFY COLUMN " + CreateField(field));
					// An index query is added when the field asks for uniqueness or indexing that
					// the column did not have.
					if ((field.IsUnique && !col.IsUnique) || (field.IsIndexed && !col.IsIndexed))
						updateList.Add(CreateIndexQuery(adapter, field));
					// The primary key for an identity field is declared by CreateField in the MODIFY.
				}
			}
			return updateList;
		}

		public override IEnumerable<string> GetTables()
		{
			yield break;
		}

		public override DbProvider CreateProvider(ConnectParams connectParams)
		{
			return new MySqlProvider((MySqlParams)connectParams);
		}

		public override string ObjectName(string name)
		{
			// Dots become underscores inside backticks, so 'dbo.Users' becomes `dbo_Users` and any
			// schema prefix is folded into the name.
			return "`" + name.Replace('.', '_') + "`";
		}

		public override string StripObjectName(string name)
		{
			// Removes every backtick but does not undo the dot replacement.
			return name.Replace("`", "");
		}

		/// <summary>
		/// MariaDB reads date literals only in the ISO form, e.g. '1900-01-01 00:00:00.000'.
		/// </summary>
		public override string FormatValue(object value)
		{
			return value is DateTime date
				? date.ToString("\\'yyyy-MM-dd HH:mm:ss.fff\\'", System.Globalization.CultureInfo.InvariantCulture)
				: base.FormatValue(value);
		}

		/// <summary>
		/// MariaDB inserts an explicit AUTO_INCREMENT Id without SET IDENTITY_INSERT;
		/// LAST_INSERT_ID(@Id) hands that Id to the SELECT LAST_INSERT_ID() that follows.
		/// </summary>
		public override string DeleteRollbackQuery(TableAdapter adapter)
		{
			string identityInsert = "SET IDENTITY_INSERT " + ObjectName(adapter.TableName);
			return base.DeleteRollbackQuery(adapter).Replace(identityInsert + " ON;", "")
				.Replace(identityInsert + " OFF;", "SELECT LAST_INSERT_ID(" + ParameterName(adapter.IdentityField.DbName) + ")");
		}

		public override DbDataAdapter GetDataAdapter(DbCommand command)
		{
			return new MySqlDataAdapter((MySqlCommand)command);
		}

		protected override string TopQuery(int limit)
		{
			// int.MaxValue means no limit and yields an empty clause; a limit of 10 gives ' LIMIT
			// 10', with a leading space.
			return limit == int.MaxValue ? "" : " LIMIT " + limit;
		}

		protected override string GetSelectValueQuery<TObj>(string function, DbObjectSelector<TObj> selector)
		{
			// The limit goes last, after the table and the join and where text, because MySQL puts
			// LIMIT at the end of a SELECT.
			return string.Format("SELECT {1} FROM {2}{3} {0}", TopQuery(selector.Limit), function, ObjectName(selector.Adapter.TableName), JoinWhereQuery(selector));
		}

		/// <summary>
		/// Plain fields are selected as `table`.`column`; fields with SelectText go through
		/// CustomText and are aliased to their DbName.
		/// </summary>
		protected override string SelectQuery(TableAdapter adapter)
		{
			var q = new StringBuilder();
			q.Append("SELECT ");
			int k = 0;
			foreach (FieldDef field in adapter.Fields)
			{
				if (k++ > 0)
					q.Append(',');
				if (String.IsNullOrEmpty(field.SelectText))
				{
					q.Append(ObjectName(field.Adapter.TableName) + "." + ObjectName(field.DbName));
				}
				else
				{
					q.AppendFormat("{0} AS {1}", CustomText(field.SelectText, field.DbName), ObjectName(field.DbName));
				}
			}
			q.AppendFormat(" FROM {0}", ObjectName(adapter.TableName));
			// Leaves {1} and {0} slots for the caller to fill, with {1} before {0}, the same order
			// in which GetSelectValueQuery places the join and where text ahead of the limit.
			q.Append("{1} {0}");
			return q.ToString();
		}
	}
}
