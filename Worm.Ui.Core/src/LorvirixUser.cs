/*
 * Adds operator data, a hashed PIN and master-user setup to the generic user base. Setting Pin
 * stores only its hash in the Pin column, and IsPinMatch hashes the candidate the same way before
 * comparing. GetOrCreateMasterUser first makes sure a system role exists, then creates the admin
 * login with a random password and gives it that role. CreateCopy builds an unsaved user that
 * carries the source's roles and permissions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Worm.Authentication;
using Worm.Ui.Core.Properties;

namespace Worm.Ui.Core
{
    public abstract class LorvirixUser<T> : UserBase<T>, ILorvirixUser where T : UserBase<T>, ILorvirixUser, new()
    {
        [DbField("OperatorPassword", 45)]
        protected string EncryptedOperatorPassword;
        private string _newPin;
        [DbField]
        public override string Name { get; set; }
        [DbField(FieldFlags.Nullable)]
        public int? OperatorId { get; set; }
        [DbField]
        public bool IsOperatorIntegrated { get; set; }
        [DbField("Pin")]
        protected string PinHash { get; set; }
        public string Pin
        {
            get { return PinHash; }
            set
            {
                _newPin = value;
                // A null value clears the stored hash instead of hashing it.
                PinHash = _newPin == null ? value : ComputeHash(_newPin);
            }
        }
        public IEnumerable<ILorvirixUser> LoadAll()
        {
            return All().Load();
        }
        public bool IsPinMatch(string pin)
        {
            // When empty passwords are allowed, an empty PIN is hashed and compared like any other
            // value.
            if (!AllowEmptyPassword && string.IsNullOrEmpty(pin))
                return false;
            return PinHash == ComputeHash(pin);
        }
        protected override void OnBeforeDelete(Result result)
        {
            if (IsInSystemRole)
                result.AddError("Cannot delete the user in the system role");
        }

        public const string DefaultSystemRoleName = "administrator";

        public const string DefaultMasterLoginName = "admin";
        public const string DefaultMasterPassword = "admin";
		public static bool GetOrCreateMasterUser(Result result)
		{
            Role systemRole = GetOrCreateSystemRole(result);

            // If a master user already exists, nothing is created and the method returns false,
            // even if the role was just created.
            T master = Get(DefaultMasterLoginName);
			if (master == null)
			{
				// each install gets its own password, given once in the result's info
				var passwordBytes = new byte[9];
				using (var random = RandomNumberGenerator.Create())
					random.GetBytes(passwordBytes);
				// Nine random bytes encode to exactly twelve Base64 characters with no padding.
				var password = Convert.ToBase64String(passwordBytes);
				master = new T() { LoginName = DefaultMasterLoginName, Password = password };
				var saveResult = master.Save();
				result += saveResult;
				if (saveResult.Succeed)
					result.AddInfo("Master user '" + master.LoginName + "' created with password '" + password + "'");
			    // The role is assigned whether or not the save succeeded, and the return value
			    // reflects both steps.
			    result += master.AddRole(systemRole, 0);
                return result.Succeed;
			}
			return false;
		}
        public static Role GetOrCreateSystemRole(Result result)
        {
            // Any role flagged IsSystem is reused, whatever its name.
            var role = Role.Get(r => r.IsSystem);
            if (role != null)
                return role;
            role = new Role(DefaultSystemRoleName) { IsSystem = true };
            var saveResult = role.Save();
            result += saveResult;
            if (saveResult.Succeed)
                result.AddInfo("System role '" + role.Name + "' created");
            return role;
        }
        public Result CreateCopy()
        {
            Result result = new Result();
            // The copy is not saved; the caller gets it through result.Data and must save it.
            var target = new T() { LoginName = "Kopia " + LoginName, Password = "TempPassword" };
            CopyRole(target);
            CopyPermissions(target);
            result.Data = target;
            return result;
        }
        public void CopyPermissions(ILorvirixUser target, Boolean clearBefore = false)
        {
            // Without clearBefore, the copied permissions are added next to the target's existing
            // ones, so duplicates are possible.
            if (clearBefore)
                target.UserRolePermissions.Delete();
            foreach (var permission in UserRolePermissions)
            {
                target.UserRolePermissions.Add(new RolePermission() { User = target, Permission = permission.Permission, Rights = permission.Rights });
            }
        }
        private void CopyRole(T target)
        {
            foreach (var role in UserRoles)
            {
                target.UserRoles.Add(new UserRole() { RoleId = role.RoleId, Priority = role.Priority });
            }
        }
        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            // Password rules apply only to a newly set password on a non-integrated user, and only
            // when the earlier checks passed.
            if (result.Succeed && !IsIntegrated && !string.IsNullOrEmpty(_newPassword))
                result.Append(UiHelper.PasswordRequirement.Validate(_newPassword));
        }
        protected LorvirixUser()
        {}
        bool ILorvirixUser.IsIntegrated { get { return IsIntegrated; } }
    }
}
