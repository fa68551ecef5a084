/*
 * Builds a MySQL connection string from the server, database and login held by the ConnectParams
 * base and caches it in CachedConnectionString until it is cleared. Assigning ConnectionString
 * parses the given text and stores its parts, so reading it back rebuilds the string from those
 * parts. CreateConnection and CreateProvider both work from these current settings.
 */
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace Worm.Provider
{
	/// <summary>
	///  ласс определ€ющий параметры необходимые дл€ подключени€ к MySql.
	/// ¬ыполн€ть подключение к MySql рекомендуетс€ через данный класс.
	/// </summary>
	public sealed class MySqlParams : ConnectParams
	{
		/// <summary>
		/// ѕризнак "ѕередача данных, как сжатого архива"
		/// </summary>
		private bool _useCompression;
		/// <summary>
		/// ѕризнак "ѕередача данных, как сжатого архива".
		/// ѕереход на сжатие может сократить траффик при удаленном доступе, 
		/// но немного утетшить производительность в локальной сети.
		/// </summary>
		public bool UseCompression
		{
			get { return _useCompression; }
			set
			{
				_useCompression = value;
				// Clearing the cache makes the next ConnectionString read rebuild the string with
				// the new compression flag.
				CachedConnectionString = null;
			}
		}

		/// <summary>
		/// ѕустой конструктор
		/// </summary>
		public MySqlParams()
		{}

		/// <summary>
		/// конструктор делающий копию параметров
		/// </summary>
		/// <param name="connectParams">копируемые параметры</param>
		public MySqlParams(ConnectParams connectParams) : base(connectParams)
		{
		}

		/// <summary>
		/// конструктор с указанием сервера и базы данных.
		/// </summary>
		/// <param name="server">сервер с которым предполагаетс€ установить соединение</param>
		/// <param name="database">имя базы данных</param>
		public MySqlParams(string server, string database) : base(server, database)
		{}

		/// <summary>
		/// conn
		/// </summary>
		public MySqlParams(string connectionString)
		{
			ConnectionString = connectionString;
		}

		/// <summary>
		/// конструктор с указанием параметров конфигурации соединени€ с мускулом.
		/// </summary>
		/// <param name="server">сервер</param>
		/// <param name="database">база данных</param>
		/// <param name="user">логин</param>
		/// <param name="password">пароль</param>
		public MySqlParams(string server, string database, string user, string password)
			: base(server, database, user, password, null)
		{}

		/// <summary>
		/// ѕровер€ет наличие на сервере имени сервера и базы данных
		/// </summary>
		public override bool IsValid
		{
			// A user is not required, since an empty user leads to integrated security.
			get { 
				return !string.IsNullOrEmpty(Server) && !string.IsNullOrEmpty(Database); 
			}
		}

		public sealed override string ConnectionString
		{
			get
			{
				// Both null and empty count as no cached string, so either one triggers a rebuild.
				if (string.IsNullOrEmpty(CachedConnectionString))
				{
					var sb = new MySqlConnectionStringBuilder();
					sb.Server = Server;
					sb.Database = Database;
					sb.AllowUserVariables = true;
					if (UseCompression)
						sb.UseCompression = true;
					// With no user name, integrated security is used and no user or password is
					// written; a null password is written as an empty string.
					if (string.IsNullOrEmpty(User))
						sb.IntegratedSecurity = true;
					else
					{
						sb.UserID = User;
						sb.Password = Password ?? "";
					}
					// The charset is appended as raw text after the builder's output.
					CachedConnectionString = sb.ConnectionString + ";charset=utf8";
				}
				return CachedConnectionString;
			}
			set
			{
				var sb = new MySqlConnectionStringBuilder(value);
				Set(sb.Server, sb.Database, sb.UserID, sb.Password, null);
				// This goes through the UseCompression setter, which also clears the cache.
				UseCompression = sb.UseCompression;
			}
		}

		public override DbProvider CreateProvider()
		{ return new MySqlProvider(this); }

		/// <summary>
		/// Each call returns a new, unopened connection built from the current string.
		/// </summary>
		public override DbConnection CreateConnection()
		{ return new MySqlConnection(ConnectionString); }
	}
}
