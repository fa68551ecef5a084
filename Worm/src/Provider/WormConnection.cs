/*
 * Holds a DbConnection and opens it on construction; a connection flagged as transactional is left
 * open on plain disposal and is disposed only when forced.
 */
namespace Worm.Provider
{
    using System.Data;
    using System.Data.Common;
    using System.Transactions;
    using Worm.Core;

    public class WormConnection : System.IDisposable
    {
        public WormConnection([NotNull] DbConnection connection, bool isTrans = false)
        {
            Connection = connection;
            IsTrans = isTrans;
            Open();
        }

        public DbConnection Connection { get; }

        public bool IsTrans { get; }

        public ConnectionState State => Connection.State;

        public void Open()
        {
            if (Connection.State != ConnectionState.Open)
                Connection.Open();
        }
	    public void EnlistTransaction(Transaction transaction)
	    {
		    Connection.EnlistTransaction(transaction);
	    }

		public void Dispose()
        {
            Dispose(false);
        }

        public void Dispose(bool force)
        {
            // Non-short-circuit OR: disposes when not transactional or when forced. Dispose()
            // passes false, so a transactional connection survives it.
            if (!IsTrans | force)
                Connection.Dispose();
        }
    }
}
