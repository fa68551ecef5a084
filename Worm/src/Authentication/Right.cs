using System.Collections.Generic;
using System.Linq;

namespace Worm.Authentication
{
    /// <summary>
    /// Access of a user or of a role to one object of the named kind
    /// </summary>
    public sealed class Right : DbObject<Right>
    {
        [DbField("UserId", FieldFlags.Nullable | FieldFlags.Indexed)]
        public int? UserId { get; set; }

        [DbField("RoleId", FieldFlags.Nullable | FieldFlags.Indexed)]
        public int? RoleId { get; set; }

        [DbField("ObjectName", 100, FieldFlags.Indexed)]
        public string ObjectName { get; set; }

        [DbField]
        public int ObjectId { get; set; }

        /// <summary>
        /// Ids of the objects of the kind that the user or one of the user's roles may access
        /// </summary>
        public static List<int> GetAccessibleIds(IUser user, string objectName)
        {
            var roleIds = user.Roles.Select(role => (int?)role.Id).ToList();
            return Where(r => r.ObjectName == objectName).Load()
                .Where(r => r.UserId == user.Id || roleIds.Contains(r.RoleId))
                .Select(r => r.ObjectId).Distinct().ToList();
        }
    }
}
