using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using Tests.Worm;
using Worm;
using Worm.Provider;
using Xunit;

namespace Tests.HydraForte
{
    /// <summary>
    /// The Forte database on MariaDB: every table of Hydra.Forte made from its mappings (tables
    /// shared by several classes get the union of their columns), plus the columns that only the
    /// classes' WHERE criteria name. Made once; each test writes its own rows.
    /// </summary>
    internal static class ForteDb
    {
        private static MySqlProvider _provider;

        /// <summary>
        /// Columns named only in the [DbTable] criteria of Hydra.Forte.
        /// </summary>
        private static readonly string[][] CriterionColumns =
        {
            new[] { "HM.TW", "typ" }, new[] { "HM.XT", "baza" }, new[] { "HM.XT", "typ" }, new[] { "HM.DP", "subtyp" },
            new[] { "HM.ZP", "subtyp" }, new[] { "HM.ZZ", "typ" }, new[] { "HM.NT", "typ" }, new[] { "HM.TX", "typ" },
            new[] { "HM.PN", "bufor" }, new[] { "HM.PN", "anulowany" }, new[] { "HM.PN", "aktywny" }, new[] { "HM.RN", "aktywny" },
        };

        public static MySqlProvider Open()
        {
            if (_provider != null)
            {
                Factory.Provider = _provider;
                return _provider;
            }
            var provider = WormFixture.CreateDatabase("worm_test_forte");
            foreach (var adapter in Factory.GetTableAdapters(typeof(global::Hydra.Forte.Article).Assembly))
            {
                var result = new Result();
                if (provider.TableExists(adapter))
                    provider.ExecuteBatch(provider.TableUpdateBatch(adapter, result).Where(q => !q.Contains(" DROP COLUMN ")), result);
                else
                    result = adapter.CreateTable();
                // An index asked for a field read by a select text (UserSession.Id) has no column
                // to go on: the table stands without it.
                Assert.True(result.Succeed || provider.TableExists(adapter), adapter + ": " + result);
            }
            foreach (var column in CriterionColumns)
            {
                if (!Columns(provider, column[0]).ContainsKey(column[1]))
                    provider.ExecuteNonQuery("ALTER TABLE " + provider.ObjectName(column[0]) + " ADD " + column[1] + " INT NOT NULL DEFAULT 0");
            }
            return _provider = provider;
        }

        private static Dictionary<string, string> Columns(MySqlProvider provider, string table)
        {
            var columns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (var connection = new MySqlConnection(provider.ConnectParams.ConnectionString))
            using (var command = new MySqlCommand("SHOW COLUMNS FROM " + provider.ObjectName(table), connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        columns[reader.GetString(0)] = reader.GetString(2) == "YES" ? "null" : reader.GetString(1);
                }
            }
            return columns;
        }

        /// <summary>
        /// Writes one row: the given columns (property names) and a neutral value (NULL where
        /// allowed) in every other column of the table; returns its id (the given one or the generated one).
        /// </summary>
        public static int Insert(string table, object row)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var column in Columns(_provider, table).Where(c => c.Key != "Id"))
            {
                var type = column.Value.ToLowerInvariant();
                values[column.Key] = type == "null" ? DBNull.Value
                    : type.StartsWith("char(36)") ? (object)Guid.Empty
                    : type.StartsWith("datetime") ? new DateTime(1900, 1, 1)
                    : type.Contains("char") || type.Contains("text") ? ""
                    : type.Contains("blob") || type.Contains("binary") ? new byte[0]
                    : (object)0;
            }
            foreach (var property in row.GetType().GetProperties())
            {
                var value = property.GetValue(row, null);
                values[property.Name] = value is Enum ? Convert.ToInt32(value) : value;
            }
            var names = values.Keys.ToArray();
            var sql = "INSERT INTO " + _provider.ObjectName(table) + " (" + string.Join(",", names.Select(n => "`" + n + "`")) +
                      ") VALUES (" + string.Join(",", names.Select((n, i) => "@p" + i)) + "); SELECT LAST_INSERT_ID()";
            using (var connection = new MySqlConnection(_provider.ConnectParams.ConnectionString))
            using (var command = new MySqlCommand(sql, connection))
            {
                for (int i = 0; i < names.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[names[i]]);
                connection.Open();
                int id = Convert.ToInt32(command.ExecuteScalar());
                return values.TryGetValue("Id", out var given) ? Convert.ToInt32(given) : id;
            }
        }
    }
}
