/*
 * Base for permission-checked persisted objects that record who created and last modified them,
 * and when. Creation fields are stamped in the constructor and again on the first Save.
 * Modification fields are stamped on each Save of a changed existing object. CloneAsNew restamps
 * creation and clears modification so the copy looks freshly made. The user comes from the
 * session's logged-in login name, or is null when nobody is logged in, and the time comes from
 * Factory.DbNow.
 */
using System;

namespace Worm.Authentication
{
    /// <summary>
    /// Derived class from PermittedObject. Has mofidified properties
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class AuthorizedObject<T> : PermittedObject<T>, ICreatedModified
        where T : AuthorizedObject<T>, new()
    {
        [DbField(FieldFlags.CreateOnly)]
        public string CreatedBy { get; protected set; }

        [DbField(FieldFlags.CreateOnly)]
        public DateTime? CreatedDate { get; protected set; }

        [DbField(FieldFlags.CreateOnly)]
        public string ModifiedBy { get; protected set; }

        [DbField(FieldFlags.CreateOnly)]
        public DateTime? ModifiedDate { get; protected set; }

        #region Constructor

        protected AuthorizedObject()
        {
            SetCreatedProperties();
        }

        /// <summary>
        /// Resolves the stored login name through the chosen user type's Get, so the caller picks
        /// the concrete user class.
        /// </summary>
        public IUser GetCreator<TUser>() where TUser : UserBase<TUser>, new()
        {
            return UserBase<TUser>.Get(CreatedBy);
        }

        public IUser GetModifier<TUser>() where TUser : UserBase<TUser>, new()
        {
            return UserBase<TUser>.Get(ModifiedBy);
        }

        #endregion

        #region Set properties

        private void SetCreatedProperties()
        {
            CreatedBy = Session.IsUserLogged ? Session.LoggedUser.LoginName : null;
            CreatedDate = Factory.DbNow;
        }

        private void SetModifiedProperties()
        {
            ModifiedBy = Session.IsUserLogged ? Session.LoggedUser.LoginName : null;
            ModifiedDate = Factory.DbNow;
        }

        private void ClearModifiedProperties()
        {
            ModifiedBy = null;
            ModifiedDate = null;
        }

        #endregion

        #region Save and Clone

        /// <summary>
        /// Method overriding for CloneAsNew to set CreatedProperties and clear ModifiedProperties
        /// </summary>
        /// <param name="withInit"></param>
        /// <returns></returns>
        public override object CloneAsNew(bool withInit)
        {
            // The cast holds because T is constrained to derive from this class.
            var nobj = (T)base.CloneAsNew(withInit);
            nobj.SetCreatedProperties();
            nobj.ClearModifiedProperties();
            return nobj;
        }

        /// <summary>
        /// Method overriding to set properties
        /// </summary>
        /// <returns></returns>
        public override Result Save()
        {
            // A new object is restamped at save time, replacing its constructor stamp. An existing
            // object that has not changed keeps its previous modified stamp.
            if (IsNew)
                SetCreatedProperties();
            else if (IsChanged)
                SetModifiedProperties();

            return base.Save();
        }

        #endregion
    }
}
