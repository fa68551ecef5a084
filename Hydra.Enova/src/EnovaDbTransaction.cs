/*
 * A disposable wrapper that passes Commit and Dispose straight on to the database transaction it
 * was given, with no checks or state of its own.
 */
using Soneta.Business.App;
using System;

namespace Hydra.Enova
{
    public class EnovaDbTransaction : IDisposable
    {
        private readonly IDatabaseTransaction _internalTransaction;

        public EnovaDbTransaction(IDatabaseTransaction transaction)
        {
            _internalTransaction = transaction;
        }

        public void Dispose()
        {
            _internalTransaction.Dispose();
        }

        public void Commit()
        {
            _internalTransaction.Commit();
        }
    }
}
