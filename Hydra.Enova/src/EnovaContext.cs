/*
 * Opens a Soneta session from a credential, keeps the transaction returned by the session's
 * Logout(true) call, and exposes both. Save commits and disposes that transaction before saving
 * the session, and Dispose releases whatever is still held.
 */
using Soneta.Business;
using System;
using Hydra.Core;

namespace Hydra.Enova
{
    public sealed class EnovaContext : IDisposable
    {
        private Session _session;
        private ITransaction _transaction;

        public Session Session => _session;
        public ITransaction Transaction => _transaction;

        public EnovaContext(SessionCredential credential)
        {
            EnovaLoader.Load(null);
            _session = EnovaLoader.CreateSession(credential, false, false, null);
            _transaction = _session.Logout(true);
        }

        public void Save()
        {
            _transaction.Commit();
            _transaction.Dispose();
            // Clearing the field makes the null-conditional in Dispose skip the transaction that
            // was already committed and disposed here.
            _transaction = null;
            _session.Save();
        }

        public void Dispose()
        {
            _transaction?.Dispose();
            _session?.Dispose();
        }
    }
}
