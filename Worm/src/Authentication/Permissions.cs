using System;
using System.Collections.Generic;

namespace Worm.Authentication
{
    /// <summary>
    /// Collection of permissions
    /// </summary>
    public sealed class Permissions : Dictionary<int, AccessRights>
    {
        /// <summary>
        /// Factory Permission Definitions
        /// </summary>
        public static readonly PermissionDefinitions Definitions = new PermissionDefinitions();

        #region Constructor

        public Permissions() { }

        public Permissions(IUser user)
        {
            Aggregate(user);
        }

        #endregion

        #region Indexers

        public AccessRights this[Enum id]
        {
            get { return this[Convert.ToInt32(id)]; }
            set { this[Convert.ToInt32(id)] = value; }
        }

        public new AccessRights this[int id]
        {
            get
            {
                if (TryGetValue(id, out AccessRights rights))
                    return rights;

                Add(id, AccessRights.None);
                return base[id];
            }
            set { base[id] = value; }
        }

        #endregion

        #region Protected

        /// <summary>
        /// Aggregate RolePermissions for IUser to tail value of Permissions
        /// </summary>
        /// <param name="user"></param>
        private void Aggregate(IUser user)
        {
            foreach (var rp in RolePermission.Load(user))
                this[rp.Permission] = rp.IsUser ? rp.Rights : (this[rp.Permission] | rp.Rights);
        }

        #endregion
    }

    /// <summary>
    /// Dictionary of Permission definitions
    /// </summary>
    public class PermissionDefinitions : Dictionary<int, string>
    {
        /// <summary>
        /// Add all permissions from enumerable collection of <see cref="KeyValuePair{T1, T2}"/> where int is Permission and string is its name
        /// </summary>
        /// <param name="definitions"></param>
        public void AddRange(IEnumerable<KeyValuePair<int, string>> definitions)
        {
            foreach (var kv in definitions) Add(kv.Key, kv.Value);
        }
    }
}
