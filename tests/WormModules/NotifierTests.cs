/*
 * Checks that a Note saved under one session id reaches an ObjectChanged handler as a remote
 * insert on a later tick. It also checks that Notifier locks count as remote only when viewed from
 * another session id.
 */
using System;
using System.Linq;
using System.Threading;
using Worm;
using Worm.Notification;
using Xunit;

namespace Tests.WormModules
{
    [DbTable("ModNote")]
    public sealed class Note : DbObject<Note>
    {
        [DbField(100)] public string Text { get; set; }
    }

    /// <summary>
    /// Two web sessions of one process stand for two workstations: each writes its notifications
    /// under its own Factory.SessionId.
    /// </summary>
    [Collection("Worm")]
    public sealed class NotifierTests
    {
        [Fact]
        public void ChangeReachesOtherWorkstationOnTickAndLocks()
        {
            ModuleDatabase.Create("worm_test_mod_notify", DbObject<Notification>.Adapter, DbObject<Note>.Adapter);
            var first = Guid.NewGuid();
            var second = Guid.NewGuid();
            // The handler is reached from the tick, not from the save, so the test waits on an
            // event instead of checking right after Save.
            var received = new ManualResetEventSlim();
            var receivedId = 0;
            ObjectChangedEventHandler onChanged = (s, e) =>
            {
                // Only remote inserts are recorded, so other operations and local events on Note
                // leave the event unset.
                if (e.IsRemote && e.Operation == OperationType.Insert)
                {
                    receivedId = e.DbObjectId;
                    received.Set();
                }
            };
            DbObject<Note>.Adapter.ObjectChanged += onChanged;
            // Registers Note for every operation type, which is what lets its saves reach the
            // other session.
            Notifier.RegisterAdapter(OperationType.All, DbObject<Note>.Adapter);
            try
            {
                Factory.SessionId = first;
                var note = new Note { Text = "Nowa" };
                Assert.True(note.Save().Succeed);
                Assert.True(received.Wait(TimeSpan.FromSeconds(20)));   // broadcast and received on the tick
                Assert.Equal(note.Id, receivedId);

                Assert.True(Notifier.Lock(note));
                Assert.False(Notifier.IsRemotelyLocked(note));          // own lock
                Factory.SessionId = second;
                Assert.True(Notifier.IsRemotelyLocked(note));
                // While the first session holds the lock, the second session cannot take it.
                Assert.False(Notifier.Lock(note));
                Factory.SessionId = first;
                Assert.True(Notifier.Unlock(note));
                Factory.SessionId = second;
                Assert.False(Notifier.IsRemotelyLocked(note));
                // After the owner unlocks, the second session can take the lock.
                Assert.True(Notifier.Lock(note));
                Assert.True(Notifier.Lock(DbObject<Notification>.All().Load().First()));   // a type no registration names
            }
            finally
            {
                // Notifier.IsEnabled and Factory.SessionId are static, so both are reset here,
                // along with the handler, to keep them from affecting later tests in the
                // collection.
                Notifier.IsEnabled = false;
                Factory.SessionId = null;
                DbObject<Note>.Adapter.ObjectChanged -= onChanged;
            }
        }
    }
}
