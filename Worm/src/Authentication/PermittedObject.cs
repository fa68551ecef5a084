using System.Linq;

namespace Worm.Authentication
{
    /// <summary>
    /// Derived class from DbObject. Has permission-dependent CRUD overridings
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class PermittedObject<T> : DbObject<T>, IDeletable
        where T : PermittedObject<T>, new()
    {
        protected bool _suppressValidation;
        private bool? _isDeletable = null;

        /// <summary>
        /// Gets PermissionScope from LoggedUser access to type T
        /// </summary>
        public override bool IsCreatable
        {
            get { return base.IsCreatable && CanLoggedUser(AccessRights.Create); }
        }

        /// <summary>
        /// Gets PermissionScope from LoggedUser access to type T
        /// </summary>
        public override bool IsReadable
        {
            get { return base.IsReadable && CanLoggedUser(AccessRights.Read); }
        }

        /// <summary>
        /// Gets PermissionScope from LoggedUser access to type T
        /// </summary>
        public override bool IsUpdatable
        {
            get { return base.IsUpdatable && CanLoggedUser(AccessRights.Update); }
        }

        /// <summary>
        /// Gets PermissionScope from LoggedUser access to type T
        /// </summary>
        public override bool IsDeletable
        {
            get { return _isDeletable ?? (base.IsDeletable && CanLoggedUser(AccessRights.Delete)); }
        }


        public void SetDeletable()
        {
            _isDeletable = true;
        }

        /// <summary>
        /// Suppress validation when save PermittedObject<typeparamref name="T"/>
        /// </summary>
        public virtual void SuppressValidation()
        {
            _suppressValidation = true;
        }

        /// <summary>
        /// Checks that LoggedUser can do right
        /// </summary>
        /// <param name="right"></param>
        /// <returns></returns>
        public bool CanLoggedUser(AccessRights right)
        {
            if (PermissionAttr == null) return true;
            return Session.IsUserLogged && Session.LoggedUser.HasAccess(PermissionAttr.Permission, right);
        }

        #region Constructor

        private static readonly PermissionAttribute PermissionAttr = TypeHelper.GetAttribute<PermissionAttribute>(typeof(T));

        protected PermittedObject() { }

        #endregion
    }
}
