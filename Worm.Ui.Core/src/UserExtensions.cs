/*
 * Extends users with a template access check that passes for permission id int.MinValue, for
 * superusers, or when the user holds the permission itself.
 */
using Worm.Authentication;

namespace Worm.Ui.Core
{
    public static class UserExtensions
    {
        public static bool HasTemplateAccess(this IUser user, int permissionId, AccessRights rights)
        {
            return permissionId == int.MinValue || user.HasAccess(SystemPermission.SuperUser, rights) || user.HasAccess(permissionId, rights);
        }
    }
}
