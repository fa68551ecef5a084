/*
 * Connection settings of a provider: server, database, login and application name. A subclass
 * builds its connection string from them and caches it in CachedConnectionString; changing any
 * setting clears that cache.
 */
using System.Data.Common;

namespace Worm.Provider
{
    public abstract class ConnectParams
    {
        private string _server;
        private string _database;
        private string _user;
        private string _password;
        private string _applicationName;

        protected ConnectParams()
        {
        }

        protected ConnectParams(ConnectParams connectParams)
        {
            Set(connectParams);
        }

        protected ConnectParams(string server, string database)
            : this(server, database, null, null, null)
        {
        }

        protected ConnectParams(string server, string database, string user, string password, string appName)
        {
            Set(server, database, user, password, appName);
        }

        public string Server
        {
            get { return _server; }
            set { _server = value; CachedConnectionString = null; }
        }

        public string Database
        {
            get { return _database; }
            set { _database = value; CachedConnectionString = null; }
        }

        public string User
        {
            get { return _user; }
            set { _user = value; CachedConnectionString = null; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; CachedConnectionString = null; }
        }

        public string ApplicationName
        {
            get { return _applicationName; }
            set { _applicationName = value; CachedConnectionString = null; }
        }

        /// <summary>
        /// The connection string last built by ConnectionString; null makes the next read rebuild it.
        /// </summary>
        protected internal string CachedConnectionString { get; set; }

        public abstract bool IsValid { get; }

        public abstract string ConnectionString { get; set; }

        public abstract DbProvider CreateProvider();

        public abstract DbConnection CreateConnection();

        public void Set(string server, string database, string user, string password, string appName)
        {
            _server = server;
            _database = database;
            _user = user;
            _password = password;
            _applicationName = appName;
            CachedConnectionString = null;
        }

        /// <summary>
        /// Copies the settings of another provider's parameters; null leaves them as they are.
        /// </summary>
        public void Set(ConnectParams connectParams)
        {
            if (connectParams != null)
                Set(connectParams.Server, connectParams.Database, connectParams.User, connectParams.Password,
                    connectParams.ApplicationName);
        }

        /// <summary>
        /// Server and database, e.g. "127.0.0.1/Lorvirix"; the login is left out.
        /// </summary>
        public override string ToString()
        {
            return Server + "/" + Database;
        }
    }
}
