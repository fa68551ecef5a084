/*
 * Holds SQL Server connection settings and turns them into an ADO.NET connection string, which is
 * built once and cached. Assigning a string parses it back into server, database, credentials and
 * application name. The same settings create the matching provider and raw SqlConnection objects,
 * so every connection uses the cached string.
 */
using System.Data.Common;
using System.Data.SqlClient;

namespace Worm.Provider
{
	/// <summary>
	/// Предоставляет параметры подключения к Microsoft SQL серверу.
	/// </summary>
	public sealed class MsSqlParams : ConnectParams
	{
		public MsSqlParams()
		{
		}

		public MsSqlParams(ConnectParams connectParams)
			: base(connectParams)
		{
		}

		public MsSqlParams(string server, string database)
			: base(server, database)
		{
		}

		public MsSqlParams(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public MsSqlParams(string server, string database, string user, string password, string appName)
			: base(server, database, user, password, appName)
		{
		}

		public override bool IsValid
		{
			// Credentials are not required, because the getter falls back to integrated security
			// when no user is set.
			get { return !string.IsNullOrEmpty(Server) && !string.IsNullOrEmpty(Database); }
		}

		private bool _multipleActiveResultSets;

		public bool MultipleActiveResultSets
		{
			get { return _multipleActiveResultSets; }
			set
			{
				_multipleActiveResultSets = value;
				CachedConnectionString = null;
			}
		}

		public override string ConnectionString
		{
			get
			{
				if (string.IsNullOrEmpty(CachedConnectionString))
				{
					var builder = new SqlConnectionStringBuilder
					              	{
					              		DataSource = Server,
					              		InitialCatalog = Database,
					              		ApplicationName = ApplicationName ?? "Lorvirix"
					              	};
					// When a provider exists, its UseTransactions setting decides MARS and
					// enlistment, and MultipleActiveResultSets is ignored; the property applies
					// only when there is no provider.
					if (Factory.Provider?.UseTransactions ?? MultipleActiveResultSets)
					{
						builder.Enlist = false;
						builder.MultipleActiveResultSets = true;
					}
					// An empty user means Windows integrated authentication; a user with a null
					// password is sent an empty password.
					if (string.IsNullOrEmpty(User))
					{
						builder.IntegratedSecurity = true;
					}
					else
					{
						builder.UserID = User;
						builder.Password = Password ?? "";
					}
					CachedConnectionString = builder.ConnectionString;
				}
				return CachedConnectionString;
			}
			set
			{
				var builder = new SqlConnectionStringBuilder(value);
				// Set receives null for the application name, so the parsed name is assigned
				// separately afterwards.
				Set(builder.DataSource, builder.InitialCatalog, builder.UserID, builder.Password, null);
				MultipleActiveResultSets = builder.MultipleActiveResultSets;
				ApplicationName = builder.ApplicationName;
			}
		}

		public override DbProvider CreateProvider()
		{
			return new MsSqlProvider(this);
		}

		public override DbConnection CreateConnection()
		{
			return new SqlConnection(ConnectionString);
		}
	}
}
