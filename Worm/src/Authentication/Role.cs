/*
 * Persisted named role whose rights are held in RolePermission rows. A system role passes every
 * rights check and cannot be deleted. The role's permission dictionary is loaded lazily and kept
 * until ClearPermissionsCache. On save, the cached entries are pointed at this role and saved too;
 * on delete, the role's user links and permission rows are removed. Saves, deletes and rights
 * updates raise the static Changed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Worm.Resource;

namespace Worm.Authentication
{
    /// <summary>
    /// Authentication: Role
    /// </summary>
    public class Role : DbObject<Role>
    {
        #region Constructor

        public Role() { }

        public Role(string name)
        {
            Name = name;
        }

        #endregion

        #region Properties

        [DbField(FieldFlags.Unique)]
        public string Name { get; set; }

        [DbField(FieldFlags.Nullable)]
        public bool IsSystem { get; set; }

        [DbField(FieldFlags.Nullable)]
        public bool IsUnit { get; set; }

        public static IEnumerable<Role> SystemRoles
        {
            get { return Where(role => role.IsSystem).Load(); }
        }

        private Dictionary<int, RolePermission> permissions = null;

        public Dictionary<int, RolePermission> Permissions
        {
            // Null means not yet loaded. For a role without rows, RolePermission.Load returns one
            // shared empty dictionary instead of a fresh one.
            get { return permissions ?? (permissions = RolePermission.Load(this)); }
        }

        public RolePermission GetPermission(int permission)
        {
            // Yields null when this role has no row for the permission.
            Permissions.TryGetValue(permission, out RolePermission rp);

            return rp;
        }

        public IEnumerable<T> GetUsers<T>() where T : UserBase<T>, new()
        {
            return UserRole.GetRoleUsers<T>(this);
        }

        #endregion

        #region Public Interface

        public bool HasRights(int permission, AccessRights rights)
        {
            // System roles return true without reading any rights. Otherwise a missing row becomes
            // an unsaved RolePermission whose rights default to None.
            return IsSystem || RolePermission.GetOrCreate(this, permission).Rights.HasRights(rights);
        }

        public bool HasRights(Enum permission, AccessRights rights)
        {
            return HasRights(Convert.ToInt32(permission), rights);
        }

        /// <summary>
        /// Gets RightSet for Role
        /// </summary>
        public RightSet Rights
        {
            get { return new RightSet(this); }
        }

        public void ClearPermissionsCache()
        {
            permissions = null;
        }

        /// <summary>
        /// Load Role by name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Role Get(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
  
            // Tries the cache with a case-insensitive name match first, then falls back to a query
            // on the exact name.
            return GetCached(role => string.Equals(role.Name, name, StringComparison.InvariantCultureIgnoreCase)) 
                ?? Get(role => role.Name == name);
        }

        /// <summary>
        /// Get Role by name or creates new one
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Role GetOrCreate(string name)
        {
            Role role = Get(name);

            // The new role is not saved; callers must call Save on it.
            return role ?? new Role(name);
        }

        #endregion

        #region Protected Overrides

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            if (string.IsNullOrEmpty(Name))
                result.AddError("Name", Strings.NameConnotBeEmpty);
        }

        protected override void OnAfterSave(Result result)
        {
            base.OnAfterSave(result);

            // Only permissions already loaded are saved. Assigning Role copies this role's current
            // Id into RoleId, which matters when the role has just been saved for the first time.
            if (permissions != null)
                foreach (var rp in permissions.Values)
                {
                    rp.Role = this;
                    result += rp.Save();
                }

            OnChanged();
        }

        protected override void OnBeforeDelete(Result result)
        {
            base.OnBeforeDelete(result);

            if (IsSystem)
                result.AddError(Strings.SystemRoleCanNotBeDeleted);
        }

        protected override void OnAfterDelete(Result result)
        {
            base.OnAfterDelete(result);

            // Runs after the base delete, using this role's Id to remove its user links and its
            // permission rows.
            DbObject<UserRole>.Where(ur => ur.RoleId == Id).Delete();
            DbObject<RolePermission>.Where(rp => rp.RoleId == Id).Delete();

            OnChanged();
        }

        #endregion

        #region Events

        public static event RoleChangedEventHandler Changed;

        /// <summary>
        /// Protected internal so that RolePermission.UpdateRights can announce rights changes.
        /// </summary>
        protected internal void OnChanged()
        {
            Changed?.Invoke(this, new RoleChangedEventArgs());
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }
    }

    public class RoleChangedEventArgs : EventArgs { }
}
