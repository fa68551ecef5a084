using System;

namespace Worm.Authentication
{
    /// <summary>
    /// Helps to manage user or Role rights
    /// </summary>
    public sealed class RightSet
    {
        #region Store

        private readonly IUser _user;
        private readonly Role _role;

        #endregion

        #region Constructor

        public RightSet(IUser user)
        {
            _user = user;
            _role = null;
        }

        public RightSet(Role role)
        {
            _user = null;
            _role = role;
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Get current <see cref="AccessRights"/> on the specified permission
        /// </summary>
        /// <param name="permission"></param>
        public AccessRights Get(int permission)
        {
            if (_role == null)
                return RolePermission.GetOrCreate(_user, permission).Rights;
            return _role.IsSystem ? AccessRights.All : RolePermission.GetOrCreate(_role, permission).Rights;
        }

        /// <summary>
        /// Get current <see cref="AccessRights"/> on the specified permission
        /// </summary>
        /// <param name="permission"></param>
        public AccessRights Get(Enum permission)
        {
            return Get(Convert.ToInt32(permission));
        }

        /// <summary>
        /// Sets additional access rights to selected permission
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="rights"></param>
        /// <returns></returns>
        public Result Set(int permission, AccessRights rights)
        {
            if (_role != null)
            {
                _role.ClearPermissionsCache();
                return RolePermission.SetRights(_role, permission, rights);
            }
            _user.ClearPermissionsCache();
            return RolePermission.SetRights(_user, permission, rights);
        }

        /// <summary>
        /// Sets additional access rights to selected permission
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="rights"></param>
        /// <returns></returns>
        public Result Set(Enum permission, AccessRights rights)
        {
            return Set(Convert.ToInt32(permission), rights);
        }

        /// <summary>
        /// Replaces rights to selected permission
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="rights"></param>
        /// <returns></returns>
        public Result Replace(int permission, AccessRights rights)
        {
            if (_role != null)
            {
                _role.ClearPermissionsCache();
                return RolePermission.ReplaceRights(_role, permission, rights);
            }
            _user.ClearPermissionsCache();
            return RolePermission.ReplaceRights(_user, permission, rights);
        }

        /// <summary>
        /// Replaces rights to selected permission
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="rights"></param>
        /// <returns></returns>
        public Result Replace(Enum permission, AccessRights rights)
        {
            return Replace(Convert.ToInt32(permission), rights);
        }

        /// <summary>
        /// Clear some access rights to selected permission
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="rights"></param>
        /// <returns></returns>
        public Result Clear(int permission, AccessRights rights)
        {
            if (_role != null)
            {
                _role.ClearPermissionsCache();
                return RolePermission.ClearRights(_role, permission, rights);
            }
            _user.ClearPermissionsCache();
            return RolePermission.ClearRights(_user, permission, rights);
        }

        /// <summary>
        /// Clear some access rights to selected permission
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="rights"></param>
        /// <returns></returns>
        public Result Clear(Enum permission, AccessRights rights)
        {
            return Clear(Convert.ToInt32(permission), rights);
        }

        #endregion
    }
}
