/*
 * Stores a named database connection definition as a cached, persisted object, with the user name
 * and password held as encrypted bytes and the list of synchronized table names kept serialized in
 * one field. A provider is built lazily from the provider type name, server, database, credentials
 * and timeout, and is reused until ClearProviderCache drops it. SyncTables is deserialized on
 * first read and, when empty, is filled from the live database. OnBeforeSave checks that list and
 * writes it back. SyncAnalyticDataSource copies each listed table into the provider of another
 * DataSource chosen as AnalyticSource.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Worm.Tools;
using Worm.Provider;

namespace Worm.Ui.Core.Reports
{
    [DbTable("Lorvirix.DataSource", TableFlags.EncryptedFields)]
    [DbCache(CacheMode.Default, 100000, 1800)]
    [InvisibleInBusinessObjectList]
    public class DataSource : GuidObject<DataSource>
    {
        [DbField("UserName", FieldFlags.StringEncryption)]
        private byte[] _userName;

        [DbField("Password", FieldFlags.StringEncryption)]
        private byte[] _password;

        [DbField("TimeOut", FieldFlags.StringEncryption)]
        private int? _timeOut;

        [DbField("AnalyticSourceId", FieldFlags.StringEncryption)]
        private int? _analyticSourceId;

        [DbField("SyncTables", int.MaxValue)]
        private byte[] _syncTablesData;

        [DbField(FieldFlags.Index | FieldFlags.Unique | FieldFlags.NotNull)]
        public string Name { get; set; }

        [DbField]
        public string Database { get; set; }

        [DbField]
        public string Server { get; set; }

        [DbField]
        public string ProviderTypeName { get; set; }

        [DbField(FieldFlags.StringEncryption)]
        public string Descryption { get; set; }

        [DbField]
        public bool IsIntegratedSecurity { get; set; }

        private List<Table> _syncTables;
        /// <summary>
        /// Built once and then cached in _syncTables, so edits to the returned list are persisted
        /// only when OnBeforeSave serializes them. Missing or zero-length data is first replaced by
        /// a serialized empty list, so deserialization always has input. If the stored list is
        /// empty and the provider exists and connects, every table name reported by the database is
        /// used, sorted.
        /// </summary>
        public List<Table> SyncTables
        {
            get
            {
                if (_syncTables == null)
                {
                    if (_syncTablesData == null ||
                        _syncTablesData.Length == 0)
                        _syncTablesData = UiHelper.Serialize(new List<string>());

                    List<string> tableNames = UiHelper.Deserialize<List<string>>(_syncTablesData);
                    if (tableNames.Any() == false &&
                    DbProvider != null &&
                    DbProvider.CheckConnection()
                    .Succeed)
                        tableNames = DbProvider.GetTables().OrderBy(t => t)
                            .ToList();

                    _syncTables = tableNames.Select(st => new Table(st)).ToList();

                    return _syncTables;
                }

                return _syncTables;
            }
        }


        public int TimeOut
        {
            // Falls back to 30 when no value is stored, and this value becomes the provider's
            // CommandTimeout.
            get => _timeOut ?? 30;
            set => _timeOut = value;
        }

        public DataSource AnalyticSource
        {
            get => Get(_analyticSourceId);
            set
            {
                // Assigning null, or the source itself, stores ZeroId, so a DataSource never
                // refers to itself as its analytic target.
                _analyticSourceId = value != null &&
                                    value.Id != Id ? value.Id : ZeroId;
                OnPropertyChanged(nameof(HasAnalyticSource));
            }
        }

        /// <summary>
        /// Reads AnalyticSource twice, so Get runs twice. A target that has not been saved counts
        /// as absent.
        /// </summary>
        public bool HasAnalyticSource => AnalyticSource != null &&
                                         AnalyticSource.IsNew == false;

        public string UserName
        {
            // Readable only inside the class, where GetProvider passes the value to the provider
            // constructor. A failed decryption yields null rather than an exception.
            private get
            {
                try
                {
                    return _userName != null
                        ? new AesCrypto(null).Decrypt(_userName)
                        : null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            set => _userName = value != null
                ? new AesCrypto(null).Encrypt(value)
                : null;
        }

        public string Password
        {
            // As with UserName, the value is decrypted on each read, and a failed decryption gives
            // null.
            private get
            {
                try
                {
                    return _password != null
                        ? new AesCrypto(null).Decrypt(_password)
                        : null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            set => _password = value != null
                ? new AesCrypto(null).Encrypt(value)
                : null;
        }

        DbProvider _dbProvider;
        public DbProvider DbProvider
        {
            // A null from GetProvider is stored as null, so each later access tries again while no
            // matching provider type exists.
            get => _dbProvider ?? (_dbProvider = GetProvider());
            set => _dbProvider = value;
        }

        private DbProvider GetProvider()
        {
            // Compares the short type Name against ProviderTypeName. The matched type needs a
            // constructor taking server, database, user name and password in that order.
            Type tp = ReportDataModule.ProviderTypes.FirstOrDefault(pt => pt.Name ==
                        ProviderTypeName);
            if (tp == null) return null;

            var dbProvider = (DbProvider)Activator.CreateInstance(tp, Server, Database, UserName, Password);
            dbProvider.CommandTimeout = TimeOut;

            return dbProvider;
        }

        public void ClearProviderCache()
        {
            // Call this after changing the connection fields, so that the next DbProvider access
            // builds a provider with the new values.
            _dbProvider = null;
        }

        public static DataSource GetOrCreate(string name)
        {
            return GetOrCreate(rds => rds.Name == name);
        }

        public static DataSource Get(string name)
        {
            return Get(rds => rds.Name == name);
        }

        public DataTable FillTable(string query, Result result)
        {

            DbProvider db = DbProvider;

            // DbProvider must be non-null here. The connection is disposed once GetDataTable
            // returns, and problems are reported through result.
            using (WormConnection conn = db.GetConnection(null))
                return ReportHelper.GetDataTable(db, db.CreateCommand(conn, query), result, "", CommandBehavior.Default);
        }

        public Result SyncAnalyticDataSource()
        {
            if (AnalyticSource == null)
                return new Result().AddError("Nie wybrano bazy analitycznej");

            if (DbProvider == null)
                return new Result().AddError("Nie można utworzyć dostawcy bazy danych");

            var tablesInfo = DbProvider.GetTablesInfo();

            var result = new Result();

            var syncTables = SyncTables.Select(st => st.Name).ToList();

            // Copies only tables that the source database reports and that SyncTables also names.
            // Each copy's Result is merged into one with +=.
            foreach (var ti in tablesInfo.Where(ti => syncTables.Contains(ti.Name)))
            {
                result += DbProvider.CopyTable(ti, AnalyticSource.DbProvider);
            }

            return result;
        }

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);

            var tablesNames = SyncTables.Select(st => st.Name).ToList();

            // Finds duplicates by comparing the distinct count with the total: for example, [A, B,
            // A] gives 2 against 3.
            if (tablesNames.Distinct().Count() != tablesNames.Count)
                result.AddError("Na liście synchronizowanych tabeli znajdując się duplikaty");

            if (tablesNames.Any(string.IsNullOrEmpty))
                result.AddError("Na liście synchronizowanych tabeli znajdując się wpisy bez wprowadzonej nazwy");

            // Writes the list back only when no check, including the base class checks, has added
            // an error.
            if (result.Succeed)
                _syncTablesData = UiHelper.Serialize(tablesNames);
        }
    }

    [InvisibleInBusinessObjectList]
    public class Table : DbObject<Table>
    {
        public Table()
        {
        }

        public Table(string name)
        {
            Name = name;
        }

        [DbField]
        public string Name { get; set; }

        /// <summary>
        /// Derives the identity from the name, so equal names share an Id. A null or empty name
        /// gives -1.
        /// </summary>
        public override int Id => !string.IsNullOrEmpty(Name) ? UiHelper.GetUniqueId(Name) : -1;

        public override Result Delete()
        {
            return new Result();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
