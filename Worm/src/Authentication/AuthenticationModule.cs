/*
 * Module that registers the table adapters for roles, role permissions, user-role links and
 * rights, and the session adapter when sessions are enabled.
 */
using System.Collections.Generic;
namespace Worm.Authentication
{
    public class AuthenticationModule : WormModule
    {
        /// <summary>
        /// Static, so constructing any module overwrites this value for all instances and for every
        /// later enumeration of RegisteredAdapters.
        /// </summary>
        public static bool UseSessions = true;

        public AuthenticationModule(bool useSessions = true)
        {
            UseSessions   = useSessions;
        }

        public override IEnumerable<TableAdapter> RegisteredAdapters
        {
            get
            {
                yield return DbObject<Role>.Adapter;
                yield return DbObject<RolePermission>.Adapter;
                yield return DbObject<UserRole>.Adapter;
                yield return DbObject<Right>.Adapter;
                // Read when the adapters are enumerated, not when the module is built.
                if (UseSessions) yield return DbObject<Session>.Adapter;
            }
        }
    }
}
