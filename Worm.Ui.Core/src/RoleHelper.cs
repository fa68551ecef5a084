/*
 * Copies a role in memory under a name prefixed with fixed text. Each source permission entry
 * becomes a new RolePermission with the same key, permission and rights, but pointing at the new
 * role. Nothing is saved, and the copy is returned in the Result's Data.
 */
using Worm.Authentication;
using Worm.Core;

namespace Worm.Ui.Core
{
    public static class RoleHelper
    {
        #region methods
        public static Result CreateRoleCopy(Role source)
        {
            var result = new Result();
            var role = new Role
            {
                Name = "Kopia " + source.Name
            };
            CopyPermissions(source , role);
            result.Data = role;
            return result;
        }
        private static void CopyPermissions(Role source, Role target)
        {
            foreach (var perm in source.Permissions)
            {
                var rolePermission = perm.Value;
                target.Permissions.Add(perm.Key, new RolePermission { Role = target, Permission = rolePermission.Permission, Rights = rolePermission.Rights });
            }
        }
        #endregion methods
    }
}
