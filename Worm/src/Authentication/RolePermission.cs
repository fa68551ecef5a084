/*
 * Persisted rights entry tying one permission number to either a role or a single user. All rows
 * are loaded once into a static array and grouped per role and per user in two caches. Any change
 * event on the adapter drops all three, so the next read reloads them. The static Set, Clear and
 * Replace helpers find or create the row for a role or user and pass the new rights to
 * UpdateRights. UpdateRights then saves, deletes or leaves the row and raises Role.Changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Worm.Resource;

namespace Worm.Authentication
{
    public class RolePermission : DbObject<RolePermission>
    {
        #region Store

        /// <summary>
        /// Snapshot of every row, filled on the first read of all and set back to null by
        /// resetCache.
        /// </summary>
        private static IEnumerable<RolePermission> _all = null;
        private static Action resetCache = null;
        /// <summary>
        /// One shared instance is returned for every role with no rows, so Load(Role) never returns
        /// null.
        /// </summary>
        private static readonly Dictionary<int, RolePermission> emptyPermissions = new Dictionary<int, RolePermission>();

        #endregion

        #region Constructor

        public RolePermission() { }

        private RolePermission(int permission, AccessRights rights = AccessRights.None)
        {
            Permission = permission;
            Rights = rights;
        }

        private RolePermission(Role role, int permission, AccessRights rights = AccessRights.None)
            : this(permission, rights)
        {
            Role = role;
        }

        private RolePermission(IUser user, int permission, AccessRights rights = AccessRights.None)
            : this(permission, rights)
        {
            // A row bound to a user leaves RoleId null.
            UserId = user.Id;
        }

        #endregion

        #region Properties

        [DbField("RoleId", FieldFlags.Nullable | FieldFlags.CreateOnly)]
        internal int? RoleId { get; private set; }

        [DbField("UserId", FieldFlags.Nullable | FieldFlags.CreateOnly)]
        internal int? UserId { get; private set; }

        [DbField("PermissionId", FieldFlags.Nullable)]
        public int Permission { get; set; }

        [DbField("Rights")]
        public AccessRights Rights { get; set; }

        public bool IsUser => UserId.HasValue;

        /// <summary>
        /// Write-only; it stores just the user's Id, not the user object.
        /// </summary>
        public IUser User { set => UserId = value.Id; }

        public T GetUser<T>() where T : UserBase<T>, new() => DbObject<T>.Get(UserId);

        private Role _role;

        public Role Role
        {
            // Resolved once from RoleId and kept in _role; the setter writes both fields.
            get { return _role ?? (_role = Role.GetOrCreate(RoleId)); }
            set
            {
                _role = value;
                // Reads the role's Id at assignment time. If the role is saved afterwards, RoleId
                // stays stale until the role is assigned again, which is why Role.OnAfterSave
                // reassigns itself.
                RoleId = _role.Id;
            }
        }

        public bool CanCreate
        {
            get => Rights.HasRights(AccessRights.Create);
            // Toggles only the Create bit and leaves the other bits as they were.
            set => Rights = value ? Rights.SetRights(AccessRights.Create) : Rights.ClearRights(AccessRights.Create);
        }

        public bool CanRead
        {
            get => Rights.HasRights(AccessRights.Read);
            set => Rights = value ? Rights.SetRights(AccessRights.Read) : Rights.ClearRights(AccessRights.Read);
        }

        public bool CanUpdate
        {
            get => Rights.HasRights(AccessRights.Update);
            set => Rights = value ? Rights.SetRights(AccessRights.Update) : Rights.ClearRights(AccessRights.Update);
        }

        public bool CanDelete
        {
            get => Rights.HasRights(AccessRights.Delete);
            set => Rights = value ? Rights.SetRights(AccessRights.Delete) : Rights.ClearRights(AccessRights.Delete);
        }

        #endregion

        #region Cache

        private static IEnumerable<RolePermission> all
        {
            get
            {
                if (_all != null) return _all;

                _all = All().AsEnumerable().ToArray();

                // The handler is subscribed only once, because resetCache stays non-null after the
                // first fill; later reloads therefore add no duplicate subscribers.
                if (resetCache == null)
                {
                    resetCache = () =>
                    {
                        _all = null;
                        // Both group caches are built from all, so they are reset together with it
                        // and never serve groups from an old snapshot.
                        roleRps.Reset(false);
                        userRps.Reset(false);
                    };

                    Adapter.ObjectChanged += (sender, args) => resetCache();
                }

                return _all;
            }
        }

        /// <summary>
        /// Maps each role id to a dictionary from permission number to row. Two rows with the same
        /// permission for one role would make ToDictionary throw.
        /// </summary>
        private static readonly ICache<int,Dictionary<int,RolePermission>> roleRps = new Cache<int, Dictionary<int, RolePermission>>()
            .Preload(() => all
                .Where(rp => rp.RoleId.HasValue)
                .GroupBy(rp => rp.RoleId.Value)
                .ToDictionary(rp => rp.Key, 
                              rps => rps.ToDictionary(rp => rp.Permission, rp => rp)));

        private static readonly ICache<int, RolePermission[]> userRps = new Cache<int, RolePermission[]>()
            .Preload(() => all.Where(rp => rp.UserId.HasValue)
                .GroupBy(rp => rp.UserId.Value)
                .ToDictionary(rp => rp.Key,
                              rp => rp.ToArray()));

        #endregion

        #region Loaders

        public static Dictionary<int,RolePermission> Load(Role role)
        {
            return roleRps.Get(role.Id) ?? emptyPermissions;
        }

        public static IEnumerable<RolePermission> Load(IUser user)
        {
            // Role rows come first and user rows last, and Permissions.Aggregate depends on this
            // order. A user row replaces the OR-merged role value: for example, roles giving Read
            // and Update plus a user row of Read end up as Read.
            var robj = user.Roles.SelectMany(role => role.Permissions.Values);
            var uobj = userRps.Get(user.Id);
            // A user with no rows of its own gets only the role rows.
            return uobj != null ? robj.Concat(uobj) : robj;
        }

        #endregion

        #region Get

        public static RolePermission Get(Role role, int permission)
        {
            return GetCached(rp => rp.RoleId == role.Id && rp.Permission == permission) ??
                   Get(rp => rp.RoleId == role.Id && rp.Permission == permission);
        }

        public static RolePermission GetOrCreate(Role role, int permission)
        {
            // The created row is unsaved; UpdateRights saves it only when the new rights are not
            // None.
            return Get(role, permission) ?? new RolePermission(role, permission);
        }

        public static RolePermission Get(IUser user, int permission)
        {
            return GetCached(rp => rp.UserId == user.Id && rp.Permission == permission) ?? 
                   Get(rp => rp.UserId == user.Id && rp.Permission == permission);
        }

        public static RolePermission GetOrCreate(IUser user, int permission)
        {
            return Get(user, permission) ?? new RolePermission(user, permission);
        }

        #endregion

        #region Set

        public static Result SetRights(Role role, int permission, AccessRights rightsToSet)
        {
            if (DbObject.IsNullOrNew(role))
                return new Result().AddError("Role", Strings.RoleIsNotValid);

            var rp = GetOrCreate(role, permission);
            // Adds bits to the current rights; for example, setting Read on a row holding Update
            // gives Read|Update.
            return rp.UpdateRights(rp.Rights | rightsToSet);
        }

        public static Result SetRights(IUser user, int permission, AccessRights rightsToSet)
        {
            if (DbObject.IsNullOrNew(user))
                return new Result().AddError("User", Strings.UserIsNotValid);

            var rp = GetOrCreate(user, permission);
            return rp.UpdateRights(rp.Rights | rightsToSet);
        }

        #endregion

        #region Clear

        public static Result ClearRights(Role role, int permission, AccessRights rightsToClear)
        {
            if (DbObject.IsNullOrNew(role))
                return new Result().AddError("Role", Strings.RoleIsNotValid);

            var rp = GetOrCreate(role, permission);
            // Removes only the named bits. Clearing every remaining bit leads UpdateRights to
            // delete the row.
            return rp.UpdateRights(rp.Rights & ~rightsToClear);
        }

        public static Result ClearRights(IUser user, int permission, AccessRights rightsToClear)
        {
            if (DbObject.IsNullOrNew(user))
                return new Result().AddError("User", Strings.UserIsNotValid);

            var rp = GetOrCreate(user, permission);
            return rp.UpdateRights(rp.Rights & ~rightsToClear);
        }

        #endregion

        #region Replace

        public static Result ReplaceRights(Role role, int permission, AccessRights newRights)
        {
            if (DbObject.IsNullOrNew(role))
                return new Result().AddError("Role", Strings.RoleIsNotValid);

            // Sets the rights exactly, dropping any bits not in newRights.
            return GetOrCreate(role, permission).UpdateRights(newRights);
        }

        public static Result ReplaceRights(IUser user, int permission, AccessRights newRights)
        {
            if (DbObject.IsNullOrNew(user))
                return new Result().AddError("User", Strings.UserIsNotValid);

            return GetOrCreate(user, permission).UpdateRights(newRights);
        }

        #endregion

        #region Common

        /// <summary>
        /// A saved row has three outcomes: None deletes it, a different value saves it, and an
        /// equal value does nothing. An unsaved row with None is never written; otherwise it is
        /// saved. Role.Changed fires only when something was written or deleted.
        /// </summary>
        private Result UpdateRights(AccessRights newRights)
        {
            var result = new Result();

            if (!IsNew)
            {
                if (newRights == AccessRights.None)
                {
                    result += Delete();
                    Role.OnChanged();
                }
                else if (Rights != newRights)
                {
                    Rights = newRights;
                    result += Save();
                    Role.OnChanged();
                }
            }
            else if (newRights != AccessRights.None)
            {
                Rights = newRights;
                result += Save();
                Role.OnChanged();
            }

            return result;
        }

        protected override void OnBeforeSave(Result result)
        {
            // Exactly one owner is allowed: a row with both RoleId and UserId set fails, and so
            // does a row with neither.
            if (RoleId.HasValue && UserId.HasValue || (!RoleId.HasValue && !UserId.HasValue))
                result.AddError(Strings.MustBeSetRoleOrUser);
        }

        #endregion
    }
}
