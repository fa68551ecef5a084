/*
 * Static hub that turns local object changes into Notification rows and replays rows written by
 * other workstations. Registered adapters feed EnqueueLocalChange through ObjectChanged. Queued
 * entries are deduplicated and saved on Factory ticks whose counter is a multiple of
 * IntervalSeconds, while lock and unlock entries are saved at once. The same tick reads newer rows
 * from other workstations, tracks remote locks, deletes expired rows and raises ObjectChanged on
 * the matching local adapter. The shared static collections are guarded by lock statements on
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Worm.Notification
{
    public static class Notifier
    {
        /// <summary>
        /// Identity written into outgoing notifications and used to find this caller's own lock
        /// rows.
        /// </summary>
        internal static Guid SessionOrWorkstationId => Factory.SessionId ?? Factory.WorkstationId;

        public static IEnumerable<Notification> RemoteLocks
        {
            get
            {
                lock (__remoteLocks)
                    return __remoteLocks.Values;
            }
        }

        /// <summary>
        /// Sessions whose non-lock notifications stay in the local queue until RemoveSession;
        /// BroadcastLocalChanges skips them.
        /// </summary>
        private static readonly HashSet<Guid> __pendingSessions = new HashSet<Guid>();
        /// <summary>
        /// Operation mask per registered adapter. A None entry keeps the adapter registered but
        /// never subscribed, and its mask filters out every remote change.
        /// </summary>
        private static readonly Dictionary<TableAdapter, OperationType> __adapterOps = new Dictionary<TableAdapter, OperationType>();
        /// <summary>
        /// Latest remote Lock notification per object, keyed by type name and id, so each object
        /// appears at most once.
        /// </summary>
        private static readonly Dictionary<DbObjectKey, Notification> __remoteLocks = new Dictionary<DbObjectKey, Notification>();
        /// <summary>
        /// Outgoing queue drained by BroadcastLocalChanges; also serves as the lock object for
        /// every queue access.
        /// </summary>
        private static readonly DbSet<Notification> __localNotifs = new DbSet<Notification>();
        /// <summary>
        /// Five intervals; at the default of 2 seconds, non-lock rows older than 10 seconds are
        /// deleted by whoever reads them.
        /// </summary>
        private static TimeSpan __maxNotificationAge => TimeSpan.FromSeconds(IntervalSeconds * 5);

        /// <summary>
        /// Set by FlushPending. The next receive pass advances past one row without propagating it
        /// and then returns, leaving later rows for the following pass.
        /// </summary>
        private static bool _flushPending;
        private static bool _thereAnyRegisteredAdapters;
        /// <summary>
        /// Highest Notification id already handled; only larger ids are read. It starts at zero, so
        /// the first pass reads every remote row.
        /// </summary>
        private static int _lastCheckedId;

        private static bool _isEnabled;

        public static bool IsEnabled
        {
            // Requires the explicit flag, a positive interval and at least one registered adapter.
            // A non-positive interval also keeps the tick handler from evaluating the modulo
            // below.
            get => _isEnabled && IntervalSeconds > 0 && _thereAnyRegisteredAdapters;
            set => _isEnabled = value;
        }

        public static IEnumerable<TableAdapter> RegisteredAdapters => IsEnabled ? __adapterOps.Select(aop => aop.Key) : Enumerable.Empty<TableAdapter>();
        public static Func<Notification, string> NotificationInfo { get; set; }
        public static int IntervalSeconds { get; set; } = 2;

        static Notifier()
        {
            // With IntervalSeconds = 2, tick counter 4 triggers a pass and 5 does not.
            Factory.Tick += (s, e) =>
                            {
                                if (IsEnabled && e.Counter % IntervalSeconds == 0)
                                    BroadcastAndReceive();
                            };
            // On shutdown, lock rows held under this identity are replaced by unlock rows.
            Factory.Terminating += (s, e) => RemoveLocalLocks();
        }

        private static void BroadcastAndReceive()
        {
            if (!IsEnabled)
                return;
            try
            {
                BroadcastLocalChanges();
                // Checked again so that disabling between the two steps skips the read.
                if (!IsEnabled)
                    return;
                ReceiveRemoteNotification();
            }
            catch (Exception ex)
            {
                // Errors go to Factory's trace and are not rethrown into the tick handler.
                Factory.OnTrace(new Result().AddError(ex));
            }
        }

        public static void RegisterAdapter(OperationType operations, TableAdapter adapter)
        {
            if (adapter == null)
                return;
            // The notification adapter itself is never registered, so saving notifications does
            // not create more notifications.
            if (adapter.ObjectType == typeof(Notification))
                return;
            if (__adapterOps.ContainsKey(adapter))
                __adapterOps[adapter] = operations;
            else
                __adapterOps.Add(adapter, operations);
            _thereAnyRegisteredAdapters = true;
            // None records the adapter without subscribing to its changes or enabling the
            // notifier.
            if (operations == OperationType.None)
                return;
            adapter.ObjectChanged += EnqueueLocalChange;
            // Any registration with a non-empty mask turns the notifier on.
            IsEnabled = true;
        }

        public static void AddSession(Guid sessionId)
        {
            // Lock and unlock notifications from this session are still sent at once; only other
            // operations are held.
            lock (__pendingSessions)
                __pendingSessions.Add(sessionId);
        }

        public static void RemoveSession(Guid sessionId)
        {
            lock (__pendingSessions)
                __pendingSessions.Remove(sessionId);
        }

        public static void RegisterAdapters(OperationType operations, IEnumerable<TableAdapter> adapters)
        {
            foreach (var adapter in adapters)
                RegisterAdapter(operations, adapter);
        }

        public static void RegisterAdapters(OperationType operations, params TableAdapter[] adapters)
        {
            RegisterAdapters(operations, (IEnumerable<TableAdapter>) adapters);
        }

        /// <summary>
        /// Only sets a flag; it takes effect during the next receive pass.
        /// </summary>
        public static void FlushPending()
        {
            _flushPending = true;
        }

        /// <summary>
        /// Goes through the same filter as adapter events, so the change is dropped unless the
        /// object's adapter is registered for this operation.
        /// </summary>
        public static void NotifyRemotes(DbObject dbObject, OperationType operation)
        {
            EnqueueLocalChange(dbObject.GetAdapter(), new ObjectChangedEventArgs(operation, dbObject));
        }

        private static void EnqueueLocalChange(TableAdapter adapter, ObjectChangedEventArgs args)
        {
            // Changes that arrived as remote replays are not sent back out.
            if (args.IsRemote)
                return;
            // Unregistered adapters and operations outside the registered mask are ignored.
            if (!__adapterOps.TryGetValue(adapter, out var handled) || (handled & args.Operation) == 0)
                return;
            var notif = new Notification(args.Operation, adapter.ObjectType, args.DbObjectId);
            // The optional hook fills Info before the entry is queued.
            if (NotificationInfo != null)
                notif.Info = NotificationInfo(notif);
            lock (__localNotifs)
            {
                if (notif.IsLockOrUnlock)
                {
                    // Only the newest lock state per object is kept, and it is saved immediately
                    // instead of on the next tick. The lock on __localNotifs is already held here,
                    // and C# monitors allow the same thread to re-enter it.
                    __localNotifs.RemoveAll(n => n.IsLockOrUnlock && n.ObjectType == notif.ObjectType && n.ObjectId == notif.ObjectId);
                    __localNotifs.Add(notif);
                    if (IsEnabled)
                        BroadcastLocalChanges();
                }
                else
                {
                    // An earlier queued entry with the same operation, type and id is replaced, so
                    // repeated updates between ticks collapse into one row carrying the newest
                    // Created time.
                    __localNotifs.RemoveAll(n => Notification.OperationTypeIdComparer.Equals(n, notif));
                    __localNotifs.Add(notif);
                }
            }
        }

        private static void BroadcastLocalChanges()
        {
            lock (__localNotifs)
            {
                // ToArray takes a snapshot so entries can be removed while looping. If Save
                // throws, that entry and the ones after it stay queued for the next pass.
                foreach (var notification in __localNotifs.Where(ln => ln.IsLockOrUnlock || !__pendingSessions.Contains(ln.WorkstationId)).ToArray())
                {
                    notification.Save();
                    __localNotifs.Remove(notification);
                }
            }
        }

        private static void ReceiveRemoteNotification()
        {
            // Reads rows whose WorkstationId differs from this machine's workstation id and whose
            // id is newer than _lastCheckedId, oldest first. TakeWhile stops the loop once the
            // enabled flag is cleared. Unlock rows saved with Guid.Empty pass this filter
            // everywhere, including on the workstation that wrote them.
            foreach (var n in DbObject<Notification>.Where(n => n.WorkstationId != Factory.WorkstationId && n.Id > _lastCheckedId)
                                                    .OrderBy(n => n.Created)
                                                    .Load()
                                                    .TakeWhile(n => _isEnabled))
            {
                // Lock tracking runs before the age check, so an expired lock row still updates
                // __remoteLocks before it is deleted.
                switch (n.Operation)
                {
                    case OperationType.Lock:
                        var lockKey = new DbObjectKey(n.ObjectType, n.ObjectId);
                        lock (__remoteLocks)
                        {
                            // Remove followed by Add replaces any earlier lock on the same key
                            // with this row.
                            __remoteLocks.Remove(lockKey);
                            __remoteLocks.Add(lockKey, n);
                        }
                        break;
                    case OperationType.Unlock:
                        lock (__remoteLocks)
                            __remoteLocks.Remove(new DbObjectKey(n.ObjectType, n.ObjectId));
                        break;
                }
                // Expired rows are deleted by whichever workstation reads them, without moving
                // _lastCheckedId and without being propagated.
                if (n.Age > MaxNotificationAge(n))
                {
                    n.Delete();
                    continue;
                }
                _lastCheckedId = n.Id;
                if (_flushPending)
                {
                    _flushPending = false;
                    return;
                }
                PropagateRemoteChanges(n);
            }
        }

        private static TimeSpan MaxNotificationAge(Notification notif)
        {
            // Lock rows live 8 hours; every other operation lives five intervals.
            return notif.Operation != OperationType.Lock ? __maxNotificationAge : TimeSpan.FromHours(8);
        }

        private static void PropagateRemoteChanges(Notification notification)
        {
            // A row without a type name, or with the zero id, names no object to refresh.
            if (notification.ObjectType == null || notification.ObjectId == DbObject.ZeroId)
                return;
            var type = TypeResolver.ResolveType(notification.ObjectType);
            if (type == null)
                return;
            var adapter = Factory.GetRegisteredAdapter(type);
            if (adapter == null)
                return;
            OperationType handled;
            // With no entry for the adapter, handled keeps the enum default, and the mask below
            // then decides whether anything is raised.
            __adapterOps.TryGetValue(adapter, out handled);
            handled = handled & notification.Operation;
            if (handled == OperationType.None)
                return;
            // For anything other than an insert, the cache entry for that id is removed so the
            // next load reads the changed row.
            if ((handled & OperationType.Insert) == 0)
                adapter.CacheInfo.Remove(notification.ObjectId);
            // Raises the masked operation and passes along the writer's id.
            adapter.OnObjectChanged(handled, notification.ObjectId, notification.WorkstationId);
        }

        public static bool IsRemotelyLocked(DbObject dbObject)
        {
            return IsRemotelyLocked(dbObject, Factory.SessionId);
        }

        public static bool IsRemotelyLocked(DbObject dbObject, Guid? sessionId)
        {
            var ntf = GetRemoteLock(dbObject, true);
            // With no session id, any remote lock counts; otherwise a lock held by that same
            // session does not.
            return ntf != null && (sessionId == null || ntf.WorkstationId != sessionId);
        }

        public static bool IsRemotelyLockedBy(DbObject dbObject, Guid sessionId, bool refresh = true)
        {
            var ntf = GetRemoteLock(dbObject, refresh);
            return ntf != null && ntf.WorkstationId == sessionId;
        }

        public static Notification GetRemoteLock(DbObject dbObject, bool refresh)
        {
            // New objects have no row yet, so they never count as locked.
            if (dbObject.IsNew)
                return null;
            // A refresh runs a full receive pass synchronously, which also propagates any pending
            // remote changes.
            if (refresh && IsEnabled)
                ReceiveRemoteNotification();
            lock (__remoteLocks)
            {
                __remoteLocks.TryGetValue(new DbObjectKey(dbObject), out var notif);
                return notif;
            }
        }

        public static bool Lock(DbObject dbObject)
        {
            return LocalLockUnlock(OperationType.Lock, dbObject);
        }

        public static bool Unlock(DbObject dbObject)
        {
            return LocalLockUnlock(OperationType.Unlock, dbObject);
        }

        private static bool LocalLockUnlock(OperationType operation, DbObject dbObject)
        {
            // New objects succeed without writing anything.
            if (dbObject.IsNew)
                return true;
            // Refuses when another session holds the lock; this check also refreshes from the
            // database first.
            if (IsRemotelyLocked(dbObject))
                return false;
            var adapter = dbObject.GetAdapter();
            var typeName = adapter.ObjectTypeName;
            // Deletes this identity's earlier lock and unlock rows for the object before queueing
            // the new one, so older lock state from this caller does not remain alongside it.
            DbObject<Notification>.Where(n => n.WorkstationId == SessionOrWorkstationId
                                              && ((n.Operation == OperationType.Lock) || (n.Operation == OperationType.Unlock))
                                              && n.ObjectType == typeName && n.ObjectId == dbObject.Id)
                                  .Delete();
            // EnqueueLocalChange saves the notice immediately when enabled, but drops it if the
            // adapter is not registered for this operation; true is returned either way.
            EnqueueLocalChange(adapter, new ObjectChangedEventArgs(operation, dbObject));
            return true;
        }

        public static void RemoveLocks(IEnumerable<Notification> notifs)
        {
            // Only Lock entries are acted on, and each one clears that object's lock rows for
            // every holder.
            foreach (var notis in notifs.Where(n => n.Operation == OperationType.Lock))
            {
                Unlock(notis);
            }
        }

        public static void RemoveLocalLocks()
        {
            // Skips when no provider is set or its connection check fails.
            if (Factory.Provider?.CheckConnection().Fail ?? true)
                return;
            var notifs = DbObject<Notification>.Where(n => n.WorkstationId == SessionOrWorkstationId && n.Operation == OperationType.Lock).Load();
            // Distinct by operation, type and id, so each object is unlocked once even when
            // several lock rows exist for it.
            foreach (var lck in notifs.Distinct(Notification.OperationTypeIdComparer))
                Unlock(lck);
        }

        private static void Unlock(Notification lck)
        {
            // Deletes every Lock row for the object, whoever wrote it, then saves an Unlock row
            // with an empty WorkstationId so every reader, including this one, receives it.
            DbObject<Notification>.Where(n => n.Operation == OperationType.Lock && n.ObjectType == lck.ObjectType && n.ObjectId == lck.ObjectId).Delete();
            new Notification(OperationType.Unlock, lck.ObjectType, lck.ObjectId) {WorkstationId = Guid.Empty}.Save();
        }


        /// <summary>
        /// Holds only a combined hash of type name and id; equality compares those hashes alone.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        public struct DbObjectKey : IEquatable<DbObjectKey>
        {
            readonly int _hash;

            internal DbObjectKey(string type, int id)
            {
                // Operator precedence scales the id before mixing in the type hash; for id 5 and a
                // null type the result is 5 * 397 = 1985.
                _hash = id.GetHashCode() * 397 ^ (type != null ? type.GetHashCode() : 0);
            }

            /// <summary>
            /// Uses the same name resolution as Notification's Type constructor, so keys built from
            /// live objects match keys built from stored rows.
            /// </summary>
            public DbObjectKey(IDbObject dbObject):this(TypeResolver.ResolveName(dbObject.GetType()), dbObject.Id)
            {
            }

            public bool Equals(DbObjectKey other)
            {
                return _hash == other._hash;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is DbObjectKey && Equals((DbObjectKey)obj);
            }

            public override int GetHashCode()
            {
                return _hash;
            }
        }
    }
}
