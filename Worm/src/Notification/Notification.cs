/*
 * Persistent record of one operation on one object, identified by a type name and an integer id,
 * and stamped with a creation time and the session or workstation id that produced it. The
 * notifier builds and saves these rows, and other workstations read them back. DbObject loads the
 * referenced object lazily through its table adapter. OperationTypeIdComparer treats two
 * notifications as the same change when operation, type name and id match, ignoring time and
 * origin.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Worm.Notification
{
    [DbTable]
    [DbCache(CacheMode.AdapterAssemblyCacheScheme, 100000, 1800)]
    [DebuggerDisplay("{Operation} {ObjectType}:{ObjectId}")]
    public class Notification : DbObject<Notification>
    {
        /// <summary>
        /// Filled by the DbObject getter on first access and then reused for the life of this
        /// instance.
        /// </summary>
        private DbObject _dbObject;

        public static IEqualityComparer<Notification> OperationTypeIdComparer { get; } = new OperationTypeIdEqualityComparer();

        [DbField(FieldFlags.Code)]
        public DateTime Created { get; private set; }

        [DbField(FieldFlags.Code)]
        public Guid WorkstationId { get; set; }

        [DbField(FieldFlags.Code)]
        public OperationType Operation { get; private set; }

        [DbField(100, FieldFlags.Code)]
        public string ObjectType { get; private set; }

        [DbField(FieldFlags.Code)]
        public int ObjectId { get; private set; }

        [DbField(200, FieldFlags.LongText)]
        public string Info { get; set; }

        /// <summary>
        /// Measured against Factory.DbNow, the same source the parameterless constructor stamps
        /// Created from.
        /// </summary>
        public TimeSpan Age => Factory.DbNow - Created;
        /// <summary>
        /// The bitwise test is true when either flag is present, including in combined values.
        /// </summary>
        public bool IsLockOrUnlock => (Operation & (OperationType.Lock | OperationType.Unlock)) != 0;

        public DbObject DbObject
        {
            get
            {
                if (_dbObject == null)
                {
                    // Resolves the stored name back to a Type, then has that type's adapter create
                    // an empty object and load it by ObjectId.
                    var adapter = Factory.GetTableAdapter(TypeResolver.ResolveType(ObjectType));
                    _dbObject = (DbObject) adapter.CreateObject();
                    _dbObject.Load(ObjectId);
                }
                return _dbObject;
            }
        }

        public Notification()
        {
            Created = Factory.DbNow;
        }

        public Notification(OperationType operation, Type dbObjectType, int dbObjectId)
            : this(operation, TypeResolver.ResolveName(dbObjectType), dbObjectId)
        {
        }

        /// <summary>
        /// this() runs first, so Created is stamped before the other fields are set.
        /// </summary>
        public Notification(OperationType operation, string dbObjectType, int dbObjectId)
            : this()
        {
            // Comes from Notifier: the current session id when Factory has one, otherwise the
            // workstation id.
            WorkstationId = Notifier.SessionOrWorkstationId;
            Operation = operation;
            ObjectType = dbObjectType;
            ObjectId = dbObjectId;
        }

        private sealed class OperationTypeIdEqualityComparer : IEqualityComparer<Notification>
        {
            public bool Equals(Notification x, Notification y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                // Runtime types must match exactly, so a derived instance never equals a base one.
                if (x.GetType() != y.GetType()) return false;
                return x.Operation == y.Operation && string.Equals(x.ObjectType, y.ObjectType) && x.ObjectId == y.ObjectId;
            }

            public int GetHashCode(Notification obj)
            {
                unchecked
                {
                    // Mixes the same three fields that Equals compares, so equal notifications get
                    // equal hashes; unchecked lets the multiplications by 397 wrap instead of
                    // throwing.
                    var hashCode = (int) obj.Operation;
                    hashCode = (hashCode * 397) ^ (obj.ObjectType?.GetHashCode() ?? 0);
                    hashCode = (hashCode * 397) ^ obj.ObjectId.GetHashCode();
                    return hashCode;
                }
            }
        }
    }
}
