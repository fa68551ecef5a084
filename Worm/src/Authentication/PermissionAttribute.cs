using System;

namespace Worm.Authentication
{
    /// <summary>
    /// PermissionAttribute is serialized into PermittedObject<typeparamref name="T"/>
    /// </summary>
    public class PermissionAttribute : Attribute
    {
        public readonly int Permission;

        /// <summary>
        /// Sets permission value to PermittedObject<typeparamref name="T"/>    
        /// </summary>
        /// <param name="permission"></param>
        public PermissionAttribute(Enum permission) : this(Convert.ToInt32(permission))
        {

        }

        /// <summary>
        /// Sets permission value to PermittedObject<typeparamref name="T"/>    
        /// </summary>
        /// <param name="permission"></param>
        public PermissionAttribute(int permission)
        {
            Permission = permission;
        }
    }
}
