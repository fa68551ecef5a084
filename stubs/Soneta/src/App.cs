// Stand-in for the enova ERP host libraries (Soneta.Business.App): the application, its company
// databases and logins. A company database is the database of Worm's default provider; on first use
// the stand-in makes the ERP's tables there from Hydra.Enova's own mappings.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Soneta.Business.Db;
using Worm;
using Worm.Provider;

namespace Soneta.Business.App
{
    public sealed class BusApplication
    {
        private readonly Dictionary<string, Database> _databases = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);

        public static readonly BusApplication Instance = new BusApplication();

        public string ApplicationName { get; set; }

        internal bool Loaded;

        /// <summary>The company database named so (its tables lie in the Worm default provider's database).</summary>
        public Database this[string company]
        {
            get
            {
                if (!Loaded)
                    throw new InvalidOperationException("Biblioteki enova nie zostały załadowane (Loader.Load).");
                if (string.IsNullOrEmpty(company))
                    throw new ArgumentException("Nie podano nazwy bazy danych enova.");
                lock (_databases)
                {
                    Database db;
                    if (!_databases.TryGetValue(company, out db))
                        _databases[company] = db = new Database(company, Factory.Provider);
                    return db;
                }
            }
        }
    }

    /// <summary>The database chose this session's save as the victim of a deadlock; the save may be repeated.</summary>
    public sealed class DeadLockSqlException : Exception
    {
        public DeadLockSqlException(Exception inner) : base("Zakleszczenie w bazie danych podczas zapisu sesji.", inner)
        {
        }
    }

    public interface IDatabaseTransaction : IDisposable
    {
        void Commit();
    }

    public interface IWebUserLoginService
    {
        IWebUser GetWebUser(string login);
    }

    public interface IWebUser
    {
        bool IsValidPassword(string password);
        void ResetPassword(string password);
    }

    public sealed class Database
    {
        private readonly List<Login> _logins = new List<Login>();
        private readonly Dictionary<string, HashSet<string>> _columns = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        private bool _schemaReady;

        internal Database(string name, DbProvider provider)
        {
            Name = name;
            Provider = provider ?? throw new InvalidOperationException("Brak połączenia z bazą danych (Factory.Provider).");
        }

        public string Name { get; }
        internal DbProvider Provider { get; }

        public IEnumerable<Login> Logins
        {
            get { lock (_logins) return _logins.ToList(); }
        }

        public void ResyncCache(bool all)
        {
            lock (_columns)
                _columns.Clear();
            EnsureSchema();
        }

        /// <summary>Logs in as the operator whose trusted account is the current Windows user.</summary>
        public Login Login(bool trusted)
        {
            EnsureSchema();
            var op = ReadRows("Operators", "Trusted", Environment.UserName).FirstOrDefault();
            if (!trusted || op == null)
                throw new UnauthorizedAccessException($"Brak operatora zaufanego dla konta '{Environment.UserName}'.");
            return AddLogin(op);
        }

        /// <summary>Logs in as the operator of the given name; a wrong password is refused.</summary>
        public Login Login(bool trusted, string user, string password)
        {
            if (trusted)
                return Login(true);
            EnsureSchema();
            var op = ReadRows("Operators", "Name", user ?? "").FirstOrDefault();
            if (op == null || !string.Equals(Convert.ToString(Value(op, "Password")), HashPassword(password), StringComparison.Ordinal))
                throw new UnauthorizedAccessException("Nieprawidłowa nazwa operatora lub hasło.");
            if (Convert.ToInt32(Value(op, "Locked") ?? 0) != 0)
                throw new UnauthorizedAccessException($"Operator '{user}' jest zablokowany.");
            return AddLogin(op);
        }

        private Login AddLogin(Dictionary<string, object> op)
        {
            var login = new Login(this, Convert.ToInt32(op["ID"]));
            lock (_logins)
                _logins.Add(login);
            return login;
        }

        internal void RemoveLogin(Login login)
        {
            lock (_logins)
                _logins.Remove(login);
        }

        public IDatabaseTransaction Logout()
        {
            return new DatabaseTransaction(this);
        }

        internal object GetService(Type type)
        {
            return null;
        }

        internal static string HashPassword(string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? "")));
        }

        private static object Value(Dictionary<string, object> row, string column)
        {
            object v;
            return row.TryGetValue(column, out v) && !(v is DBNull) ? v : null;
        }

        #region schema

        /// <summary>
        /// Makes the ERP's tables from the mappings of Hydra.Enova (the reader of this database) and
        /// the operator "Administrator" (empty password) of a new database.
        /// </summary>
        internal void EnsureSchema()
        {
            if (_schemaReady)
                return;
            var mappings = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Hydra.Enova");
            if (mappings != null)
            {
                var adapters = Factory.GetTableAdapters(mappings)
                    .Where(a => a.CustomQuery == QueryType.Undefined && !string.IsNullOrEmpty(a.TableName))
                    .ToList();
                foreach (var table in adapters.GroupBy(a => a.TableNameWithoutSchema, StringComparer.OrdinalIgnoreCase))
                {
                    if (string.Equals(table.Key, "Licencje", StringComparison.OrdinalIgnoreCase))
                        MakeTable(LicenceProvider(), table.ToList());
                    else
                        MakeTable(Provider, table.ToList());
                }
            }
            lock (_columns)
                _columns.Clear();
            if (!Columns("Operators").Contains("Password"))
                Execute($"ALTER TABLE {Provider.ObjectName("Operators")} ADD {Provider.ObjectName("Password")} VARCHAR(100) NULL");
            if (!Columns("Operators").Contains("Locked"))
                Execute($"ALTER TABLE {Provider.ObjectName("Operators")} ADD {Provider.ObjectName("Locked")} INT NOT NULL DEFAULT 0");
            // the target store of an MM, which no mapping of Hydra.Enova reads
            if (!Columns("DokHandlowe").Contains("MagazynDo"))
                Execute($"ALTER TABLE {Provider.ObjectName("DokHandlowe")} ADD {Provider.ObjectName("MagazynDo")} INT NULL");
            lock (_columns)
                _columns.Clear();
            if (!ReadRows("Operators", null, null).Any())
                Insert(null, "Operators", new Dictionary<string, object> { { "Name", "Administrator" }, { "Password", HashPassword("") }, { "Guid", Guid.NewGuid() } });
            if (!ReadRows("OkresyMag", null, null).Any())
                Insert(null, "OkresyMag", new Dictionary<string, object>
                {
                    { "Guid", Guid.NewGuid() }, { "OkresFrom", new DateTime(2000, 1, 1) }, { "OkresTo", new DateTime(9999, 12, 31) }, { "Zamkniety", 0 }
                });
            _schemaReady = true;
        }

        /// <summary>
        /// Makes a table shared by several mappings (DokHandlowe is read by BaseDocument, StoreDocument,
        /// SalesDocument ...): the union of their columns, all nullable; an existing table is left as it is.
        /// </summary>
        private static void MakeTable(DbProvider provider, List<TableAdapter> adapters)
        {
            string name = adapters[0].TableNameWithoutSchema;
            if (provider.TableExists(name))
                return;
            var id = adapters.SelectMany(a => a.Fields).FirstOrDefault(f => f.IsIdentity)?.DbName ?? "Id";
            Execute(provider, "CREATE TABLE " + provider.ObjectName(name) + " (" + provider.ObjectName(id)
                              + " INT AUTO_INCREMENT PRIMARY KEY) DEFAULT CHARACTER SET utf8 COLLATE utf8_general_ci");
            var done = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { id };
            foreach (var field in adapters.SelectMany(a => a.Fields))
            {
                // computed fields (a select text over other tables) are no columns
                if (string.IsNullOrEmpty(field.DbName) || !field.IsCreatable || field.DbTypeProp == null || !done.Add(field.DbName))
                    continue;
                var type = new StringBuilder();
                string sqlType = field.DbTypeProp.SqlType;
                if (string.Equals(sqlType, "UNKNOWN", StringComparison.OrdinalIgnoreCase))
                {
                    Console.Error.WriteLine($"enova: kolumna {name}.{field.DbName} typu {field.Type} pominięta");
                    continue;
                }
                bool isText = field.DbTypeProp.DbType == (int)System.Data.DbType.String;
                if (field.Size > 20000 && isText)
                    type.Append("LONGTEXT");
                else if (field.Size > 20000 && field.DbTypeProp.DbType == (int)System.Data.DbType.Binary)
                    type.Append("LONGBLOB");
                else
                {
                    type.Append(sqlType);
                    if (field.Size >= 0 || field.Scale >= 0)
                        type.Append('(').Append(field.Size >= 0 ? field.Size : 0).Append(field.Scale >= 0 ? "," + field.Scale : "").Append(')');
                    else if (isText && sqlType.IndexOf("char", StringComparison.OrdinalIgnoreCase) >= 0)
                        type.Append("(255)");
                }
                Execute(provider, "ALTER TABLE " + provider.ObjectName(name) + " ADD " + provider.ObjectName(field.DbName) + " " + type + " NULL");
            }
        }

        private static void Execute(DbProvider provider, string sql)
        {
            using (var wc = provider.GetConnection())
            {
                wc.Open();
                using (var cmd = wc.Connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>The licence database Enova_Licence beside the company database (made when missing).</summary>
        private DbProvider LicenceProvider()
        {
            var connectParams = Provider.CreateConnectParams();
            connectParams.Set(Provider.ConnectParams);
            connectParams.Database = "Enova_Licence";
            var provider = Provider.CreateProvider(connectParams);
            var created = provider.CreateDatabase();
            if (created.Fail)
                throw new InvalidOperationException("Nie można utworzyć bazy licencji: " + created);
            return provider;
        }

        internal IEnumerable<string> ForeignRelations(string table)
        {
            return new string[0];
        }

        internal HashSet<string> Columns(string table)
        {
            lock (_columns)
            {
                HashSet<string> cols;
                if (_columns.TryGetValue(table, out cols))
                    return cols;
                cols = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    using (var wc = Provider.GetConnection())
                    {
                        wc.Open();
                        using (var cmd = wc.Connection.CreateCommand())
                        {
                            cmd.CommandText = "SELECT * FROM " + Provider.ObjectName(table) + " WHERE 1=0";
                            using (var reader = cmd.ExecuteReader())
                                for (int i = 0; i < reader.FieldCount; i++)
                                    cols.Add(reader.GetName(i));
                        }
                    }
                }
                catch (DbException)
                {
                    // no such table: nothing is stored there
                }
                _columns[table] = cols;
                return cols;
            }
        }

        #endregion

        #region reading

        internal Dictionary<string, object> ReadRow(string table, int id)
        {
            return ReadRows(table, "ID", id).FirstOrDefault();
        }

        internal List<Dictionary<string, object>> ReadRows(string table, string column, object value)
        {
            var rows = new List<Dictionary<string, object>>();
            if (Columns(table).Count == 0 || (column != null && !Columns(table).Contains(column)))
                return rows;
            using (var wc = Provider.GetConnection())
            {
                wc.Open();
                using (var cmd = wc.Connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM " + Provider.ObjectName(table)
                                      + (column == null ? "" : " WHERE " + Provider.ObjectName(column) + " = @p0")
                                      + " ORDER BY " + Provider.ObjectName("ID");
                    if (column != null)
                        AddParameter(cmd, "@p0", value);
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read())
                        {
                            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                            for (int i = 0; i < reader.FieldCount; i++)
                                row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                            rows.Add(row);
                        }
                }
            }
            return rows;
        }

        internal object ReadFeature(string table, int id, string name)
        {
            var row = ReadRows("Features", "Parent", id).FirstOrDefault(f =>
                string.Equals(Convert.ToString(Value(f, "ParentType")), table, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Convert.ToString(Value(f, "Name")), name, StringComparison.OrdinalIgnoreCase));
            return row == null ? null : Value(row, "Data");
        }

        internal FeatureDefinition ReadFeatureDef(string table, string name)
        {
            var row = ReadRows("FeatureDefs", "Name", name).FirstOrDefault(f =>
                string.Equals(Convert.ToString(Value(f, "TableName")), table, StringComparison.OrdinalIgnoreCase));
            if (row == null)
                return null;
            int typeNumber = Convert.ToInt32(Value(row, "TypeNumber") ?? 2);
            return new FeatureDefinition
            {
                Name = name,
                History = Convert.ToInt32(Value(row, "History") ?? 0) != 0,
                FeatureType = FeatureClrType(typeNumber)
            };
        }

        private static Type FeatureClrType(int typeNumber)
        {
            switch (typeNumber)
            {
                case 0: return typeof(int);
                case 1: return typeof(bool);
                case 3: return typeof(decimal);
                case 4: return typeof(double);
                case 5: return typeof(DateTime);
                default: return typeof(string);
            }
        }

        #endregion

        #region writing

        /// <summary>
        /// Writes the rows of a session in one database transaction of the ERP's own connection,
        /// apart from a transaction scope of the caller (the ERP is a database of its own).
        /// </summary>
        internal void Write(Session session, List<Row> rows)
        {
            using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            using (var wc = Provider.GetConnection())
            {
                wc.Open();
                using (var tx = wc.Connection.BeginTransaction())
                {
                    _tx = tx;
                    try
                    {
                        // rows made while saving (stock, lots) are saved in the same pass
                        for (int i = 0; i < rows.Count; i++)
                            WriteRow(tx, rows[i]);
                        session.RunAfterWrite();
                        tx.Commit();
                    }
                    catch (DbException e) when (e.Message.IndexOf("deadlock", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        throw new DeadLockSqlException(e);
                    }
                    finally
                    {
                        _tx = null;
                    }
                }
            }
        }

        [ThreadStatic] private static DbTransaction _tx;

        private void WriteRow(DbTransaction tx, Row row)
        {
            if (row.IsDeleted)
            {
                if (row.ID > 0)
                {
                    Execute(tx, "DELETE FROM " + Provider.ObjectName("Features") + " WHERE " + Provider.ObjectName("Parent") + " = @p0 AND "
                                + Provider.ObjectName("ParentType") + " = @p1", row.ID, row.TableName);
                    Execute(tx, "DELETE FROM " + Provider.ObjectName(row.TableName) + " WHERE " + Provider.ObjectName("ID") + " = @p0", row.ID);
                }
                return;
            }
            row.OnSaving();
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            row.Write(values);
            if (row.ID <= 0)
            {
                row.ID = Insert(tx, row.TableName, values);
                row.IsAdded = false;
            }
            else
            {
                var changed = values.Where(p => row.Loaded == null || !row.Loaded.ContainsKey(p.Key) || !SameValue(row.Loaded[p.Key], p.Value))
                    .ToDictionary(p => p.Key, p => p.Value);
                Update(tx, row.TableName, row.ID, changed);
            }
            row.Loaded = values;
            values["ID"] = row.ID;
            WriteFeatures(tx, row);
            row.OnSaved();
        }

        private static bool SameValue(object a, object b)
        {
            return string.Equals(Convert.ToString(Normalize(a), CultureInfo.InvariantCulture), Convert.ToString(Normalize(b), CultureInfo.InvariantCulture));
        }

        private static object Normalize(object v)
        {
            if (v is Enum)
                return Convert.ToInt32(v);
            if (v is bool)
                return (bool)v ? 1 : 0;
            if (v is double || v is float || v is decimal)
                return Convert.ToDecimal(v).ToString("0.##########", CultureInfo.InvariantCulture);
            return v;
        }

        private void WriteFeatures(DbTransaction tx, Row row)
        {
            if (row.Features.Values.Count == 0)
                return;
            foreach (var feature in row.Features.Values)
            {
                Execute(tx, "DELETE FROM " + Provider.ObjectName("Features") + " WHERE " + Provider.ObjectName("Parent") + " = @p0 AND "
                            + Provider.ObjectName("ParentType") + " = @p1 AND " + Provider.ObjectName("Name") + " = @p2", row.ID, row.TableName, feature.Key);
                if (feature.Value == null)
                    continue;
                string data = feature.Value is IFormattable f
                    ? f.ToString(feature.Value is DateTime ? "yyyy-MM-dd HH:mm:ss" : null, CultureInfo.InvariantCulture)
                    : feature.Value is Row r ? r.ID.ToString(CultureInfo.InvariantCulture) : feature.Value.ToString();
                Insert(tx, "Features", new Dictionary<string, object>
                {
                    { "Parent", row.ID }, { "ParentType", row.TableName }, { "Name", feature.Key }, { "Data", data }, { "Lp", 0 }
                });
            }
        }

        internal int Insert(DbTransaction tx, string table, Dictionary<string, object> values)
        {
            var cols = Columns(table);
            if (cols.Count == 0)
                throw new InvalidOperationException($"Brak tabeli {table} w bazie enova.");
            var stored = values.Where(p => cols.Contains(p.Key) && !string.Equals(p.Key, "ID", StringComparison.OrdinalIgnoreCase)).ToList();
            var sql = new StringBuilder("INSERT INTO ").Append(Provider.ObjectName(table)).Append(" (")
                .Append(string.Join(", ", stored.Select(p => Provider.ObjectName(p.Key)))).Append(") VALUES (")
                .Append(string.Join(", ", stored.Select((p, i) => "@p" + i))).Append("); SELECT LAST_INSERT_ID();");
            return Convert.ToInt32(Scalar(tx, sql.ToString(), stored.Select(p => p.Value).ToArray()));
        }

        private void Update(DbTransaction tx, string table, int id, Dictionary<string, object> values)
        {
            var cols = Columns(table);
            var stored = values.Where(p => cols.Contains(p.Key) && !string.Equals(p.Key, "ID", StringComparison.OrdinalIgnoreCase)).ToList();
            if (stored.Count == 0)
                return;
            var sql = "UPDATE " + Provider.ObjectName(table) + " SET " + string.Join(", ", stored.Select((p, i) => Provider.ObjectName(p.Key) + " = @p" + i))
                      + " WHERE " + Provider.ObjectName("ID") + " = @p" + stored.Count;
            Execute(tx, sql, stored.Select(p => p.Value).Concat(new object[] { id }).ToArray());
        }

        /// <summary>Reads rows inside the running save, so that rows written before are seen.</summary>
        internal List<Dictionary<string, object>> Query(string sql, params object[] args)
        {
            if (_tx == null)
            {
                using (var wc = Provider.GetConnection())
                {
                    wc.Open();
                    return Query(wc.Connection, null, sql, args);
                }
            }
            return Query(_tx.Connection, _tx, sql, args);
        }

        private static List<Dictionary<string, object>> Query(DbConnection connection, DbTransaction tx, string sql, object[] args)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var cmd = connection.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = sql;
                for (int i = 0; i < args.Length; i++)
                    AddParameter(cmd, "@p" + i, args[i]);
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < reader.FieldCount; i++)
                            row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        /// <summary>Runs a statement inside the running save.</summary>
        internal void Execute(string sql, params object[] args)
        {
            if (_tx != null)
            {
                Execute(_tx, sql, args);
                return;
            }
            using (var wc = Provider.GetConnection())
            {
                wc.Open();
                using (var cmd = wc.Connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    for (int i = 0; i < args.Length; i++)
                        AddParameter(cmd, "@p" + i, args[i]);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        internal int InsertRow(string table, Dictionary<string, object> values) => Insert(_tx, table, values);

        private void Execute(DbTransaction tx, string sql, params object[] args)
        {
            Scalar(tx, sql, args);
        }

        private object Scalar(DbTransaction tx, string sql, object[] args)
        {
            if (tx == null)
            {
                using (var wc = Provider.GetConnection())
                {
                    wc.Open();
                    using (var cmd = wc.Connection.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        for (int i = 0; i < args.Length; i++)
                            AddParameter(cmd, "@p" + i, args[i]);
                        return cmd.ExecuteScalar();
                    }
                }
            }
            return Scalar(tx, sql, args, 0);
        }

        private static object Scalar(DbTransaction tx, string sql, object[] args, int _)
        {
            using (var cmd = tx.Connection.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = sql;
                for (int i = 0; i < args.Length; i++)
                    AddParameter(cmd, "@p" + i, args[i]);
                return cmd.ExecuteScalar();
            }
        }

        private static void AddParameter(DbCommand cmd, string name, object value)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = name;
            if (value is Enum)
                value = Convert.ToInt32(value);
            else if (value is Guid)
                value = value.ToString();
            p.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(p);
        }

        #endregion

        private sealed class DatabaseTransaction : IDatabaseTransaction
        {
            private readonly Database _database;

            public DatabaseTransaction(Database database)
            {
                _database = database;
            }

            public void Commit()
            {
                _database.EnsureSchema();
            }

            public void Dispose()
            {
            }
        }
    }

    /// <summary>A login of an operator to a company database.</summary>
    public sealed class Login
    {
        internal Login(Database database, int operatorId)
        {
            Database = database;
            OperatorId = operatorId;
        }

        public Database Database { get; }
        internal int OperatorId { get; }

        /// <summary>The operator logged in (read in a session of the login).</summary>
        public Operator Operator
        {
            get
            {
                var values = Database.ReadRow("Operators", OperatorId);
                if (values == null)
                    return null;
                var op = new Operator();
                op.ReadValues(values);
                return op;
            }
        }

        public Session CreateSession(bool readOnly, bool config, string name)
        {
            return new Session(this, readOnly, config, name);
        }
    }

    /// <summary>List of the company databases ("Lista baz danych.xml").</summary>
    [XmlRoot("DatabaseCollection")]
    public sealed class DatabaseCollection : List<DatabaseCollection.Item>
    {
        public static readonly XmlSerializer Serializer = new XmlSerializer(typeof(DatabaseCollection));

        public sealed class Item
        {
            [XmlAttribute] public string Name { get; set; }
            [XmlAttribute] public string Server { get; set; }
            [XmlAttribute] public string DatabaseName { get; set; }
        }
    }

    /// <summary>Files of the application's configuration folder.</summary>
    public sealed class FileStorageProvider
    {
        public static readonly FileStorageProvider Global = new FileStorageProvider();

        public StreamReader GetStreamReader(string name)
        {
            return new StreamReader(Tools.Storage.GetStreamFullPath(name));
        }
    }
}
