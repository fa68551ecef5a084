/*
 * Keeps user accounts mapped to a table and the login session of each thread. UserBase<T> hashes
 * passwords salted with the upper-cased login and the namespace of T. It caches users by login,
 * ignoring case, and empties that cache whenever a user, user-role or role row changes. Roles,
 * units and permissions load lazily and are dropped by Clear or UpdatePermissions. LogOn finds the
 * user, checks the password and, when sessions are used, calls Session.Create, which sets the
 * thread's Current session and raises UserLoggedOn; a factory tick keeps that session's row fresh
 * and deletes stale ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Worm.Core;
using Worm.Resource;
using Worm.Tools;

namespace Worm.Authentication
{
    public abstract class UserBase<T> : DbObject<T>, IUser
        where T : UserBase<T>, new()
    {
        /// <summary>
        /// When true, ComputeHash adds no salt, and OnBeforeSave stops asking for a new password
        /// after a login rename.
        /// </summary>
        [Obsolete("Do not use simple hashing")] public static bool UseSimpleHashing = false;
		/// <summary>
		/// Lets an empty password match, skips the password rules for it, and lets a save store the
		/// hash of an empty text.
		/// </summary>
		public static bool AllowEmptyPassword = false;

		public string TypeName => GetType().FullName;

		[DbField(FieldFlags.Unique)]
		public string LoginName { get; set; }
		[DbField("Password")]
		protected string PasswordHash { get; set; }
		/// <summary>
		/// Plain text of the last password set on this instance; null means none was set, which
		/// OnBeforeSave uses to tell a password change from no change.
		/// </summary>
		protected string _newPassword;
		[DbField(FieldFlags.Nullable)]
		public int? CurrentUnitId { get; set; }
		public virtual string Name
		{
			get { return LoginName; }
			set { LoginName = value; }
		}
		public bool IsIntegrated => IsLoginIntegrated(LoginName);
		public bool IsLogged => Session.Get(this) != null;
		public virtual bool IsDisabled => false;
		/// <summary>
		/// A null becomes an empty text, and the hash is computed at once with the current
		/// LoginName, so setting LoginName afterwards leaves a hash salted with the old login.
		/// </summary>
		public string Password
		{ 
			set
			{
				_newPassword = value ?? "";
				PasswordHash = ComputeHash(_newPassword);
			}
		}

		/// <summary>
		/// A blank login yields null without a lookup, and a missing user is not stored; a lookup
		/// searches the adapter cache ignoring case, then queries by the exact login.
		/// </summary>
		private static readonly ICache<string, T> users = new Cache<string, T>(StringComparer.OrdinalIgnoreCase)
		.Init(() =>
		{
			Adapter.ObjectChanged += (sender, args) => users.Reset(false);
			DbObject<UserRole>.Adapter.ObjectChanged += (sender, args) => users.Reset(false);
			DbObject<Role>.Adapter.ObjectChanged += (sender, args) => users.Reset(false);
		})
		.IfReturn(string.IsNullOrWhiteSpace, login => null)
		.LoadItem(login => GetCached(u => string.Equals(u.LoginName, login, StringComparison.OrdinalIgnoreCase))
		               	?? Get(u => u.LoginName == login))
		.StoreItemIf(user => user != null);

		private Role _currentUnit;
		public Role CurrentUnit
		{
			// Resolved from Units by CurrentUnitId; setting null stores NullId.
			get { return _currentUnit ?? (_currentUnit = Units.FirstOrDefault(unit => unit.Id == CurrentUnitId)); }
			set
			{
				_currentUnit = value;
				CurrentUnitId = _currentUnit?.Id ?? NullId;
			}
		}

		private Role[] _unitsAndRoles;
		/// <summary>
		/// Loaded once and reused until Clear or UpdatePermissions drops it; Units and Roles are
		/// both filtered from it.
		/// </summary>
		public Role[] UnitsAndRoles => _unitsAndRoles ?? (_unitsAndRoles = UserRole.GetUserRoles((T)this).ToArray());
		public IEnumerable<Role> Units => UnitsAndRoles.Where(role => role.IsUnit);
		public IEnumerable<Role> Roles => UnitsAndRoles.Where(role => !role.IsUnit);

		private DbSet<UserRole> _userRoles;
		/// <summary>
		/// OnAfterSave saves this set only when it was loaded.
		/// </summary>
		public DbSet<UserRole> UserRoles => _userRoles ?? (_userRoles = UserRole.Load(this));

		private Permissions _permissions;
		public Permissions Permissions => _permissions ?? (_permissions = new Permissions(this));

		private DbSet<RolePermission> _userRolePermissions;
		public DbSet<RolePermission> UserRolePermissions => _userRolePermissions ?? (
		        _userRolePermissions = DbObject<RolePermission>.Where(rp => rp.UserId == Id).Load());

		/// <summary>
		/// Also drops every lazily loaded role and permission set, so the next access reloads them
		/// for the new row.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			_currentUnit = null;
			_unitsAndRoles = null;
			_userRoles = null;
			_permissions = null;
			_userRolePermissions = null;
		}

		/// <summary>
		/// Drops only the permissions; UpdatePermissions also drops the cached roles.
		/// </summary>
		public void ClearPermissionsCache()
		{
			_permissions = null;
		}

		/// <summary>
		/// Weak references to the constructed users of T, so a role change can reset their roles
		/// without keeping them alive; being static, the list and the flag below exist once per T.
		/// </summary>
		private static readonly List<WeakReference<UserBase<T>>> constructedUsers = new List<WeakReference<UserBase<T>>>();
		private static bool roleChangedSubscribed;

		/// <summary>
		/// Under the lock, subscribes to Role.Changed once per T, prunes references whose user was
		/// collected, and registers this instance.
		/// </summary>
		protected override void OnConstruct()
		{
			lock (constructedUsers)
			{
				if (!roleChangedSubscribed)
				{
					roleChangedSubscribed = true;
					Role.Changed += (se, e) => UpdateConstructedUsers();
				}
				constructedUsers.RemoveAll(r => { UserBase<T> u; return !r.TryGetTarget(out u); });
				constructedUsers.Add(new WeakReference<UserBase<T>>(this));
			}
		}

		/// <summary>
		/// Copies the live users under the lock and resets them outside it, so the lock is not held
		/// while they change.
		/// </summary>
		private static void UpdateConstructedUsers()
		{
			UserBase<T>[] alive;
			lock (constructedUsers)
				alive = constructedUsers.Select(r => { UserBase<T> u; return r.TryGetTarget(out u) ? u : null; })
					.Where(u => u != null).ToArray();
			foreach (var user in alive)
				user.UpdatePermissions();
		}

		public RightSet Rights => new RightSet(this);

		public int GetRolePriority(Role role)
		{
			return UserRole.GetPriority((T)this, role);
		}

		public Result SetRolePriority(Role role, int priority)
		{
			return UserRole.SetPriority((T)this, role, priority);
		}

		public static bool IsLoginIntegrated(string loginName)
		{
			return !string.IsNullOrEmpty(loginName) && loginName.Contains('\\');
		}

		/// <summary>
		/// ORs the level of each permission; an empty sequence gives None.
		/// </summary>
		private AccessRights AccessLevel(IEnumerable<int> permissions)
		{
			return permissions.Aggregate(AccessRights.None, (current, permission) => current | AccessLevel(permission));
		}

		public virtual AccessRights AccessLevel(int permission)
		{
			// A user in a system role gets All for any permission.
			return IsInSystemRole ? AccessRights.All : Permissions[permission];
		}

		public AccessRights AccessLevel(Enum permission)
		{
			return AccessLevel(Convert.ToInt32(permission));
		}

		public bool HasAccessToAny(IEnumerable<int> permissions, AccessRights rights)
		{
			// A null sequence gives false instead of throwing.
			return permissions != null && AccessLevel(permissions).HasRights(rights);
		}

		public bool HasAccess(int permission, AccessRights rights)
		{
			return AccessLevel(permission).HasRights(rights);
		}

		public bool HasAccess(Enum permission, AccessRights rights)
		{
			return AccessLevel(permission).HasRights(rights);
		}

		/// <summary>
		/// Only roles count here; units are filtered out.
		/// </summary>
		public bool IsInSystemRole => Roles.Any(role => role.IsSystem);

		public bool IsInRole(Role role)
		{
			// Compares by Id among roles only; a null role gives false.
			return role != null && Roles.Any(r => r.Id == role.Id);
		}

		public Result AddRole(Role role, int priority = 0)
		{
			Result result = UserRole.Add((T)this, role, priority);
			// Runs even when the add failed, so the cached roles reload either way.
			UpdatePermissions();
			return result;
		}

		public Result RemoveRole(Role role)
		{
			Result result = UserRole.Remove((T)this, role);
			UpdatePermissions();
			return result;
		}

		public void UpdatePermissions()
		{
			_unitsAndRoles = null;
			_permissions = null;
		}

		public static string CurrentWindowsIdentityName
		{
			get
			{
				var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
				return identity?.Name;
			}
		}

		Result IUser.LogOn(string login, string password, bool createSession)
		{
			return LogOn(login, password, createSession);
		}

		Result IUser.LogOut()
		{
			return LogOut();
		}

		/// <summary>
		/// An empty login falls back to the Windows account running the process. Unknown user and
		/// wrong password give the same error, and result.Data keeps the user found even on
		/// failure.
		/// </summary>
		public static Result LogOn(string loginName = null, string password = null, bool createSession = true)
		{
			var result = new Result();
			if (string.IsNullOrEmpty(loginName))
			{
				loginName = CurrentWindowsIdentityName;
				password = GetIntegratedPassword(loginName);
			}
			if (string.IsNullOrEmpty(loginName))
				return result.AddError("Login", Strings.LoginNameConnotBeEmpty);
			var user = Get(loginName);
			result.Data = user;
			if (user != null)
			{
				// Errors added by this hook stop the logon before the password is checked.
				user.OnBeforeLogOn(result);
				if (result.Fail)
					return result;
				// An integrated login matches only when it is the running Windows account; its
				// stored hash comes from the derived integrated text set by OnBeforeSave.
				var passwordMatch = (!IsLoginIntegrated(loginName)
				                     || string.Equals(loginName, CurrentWindowsIdentityName, StringComparison.OrdinalIgnoreCase))
				                    && user.IsPasswordMatch(password);
				if (createSession && AuthenticationModule.UseSessions)
				{
					// A logged user in a system role may open a session for another user without
					// that user's password.
					var openInSystemUnitId = Session.IsUserLogged && Session.LoggedUser.IsInSystemRole;
					if (passwordMatch || openInSystemUnitId)
					{
						// Session creation can still fail, for example at the session limit.
						result.Append(user.CreateSession());
						return result;
					}
				}
				else if (passwordMatch)
					return result;
			}
			return result.AddError("Login", Strings.WrongLoginOrPassword);
		}

		protected virtual void OnBeforeLogOn(Result result)
		{
		}

		protected Result CreateSession()
		{
			return AuthenticationModule.UseSessions ? Session.Create(this) : new Result();
		}

		public static Result LogOut()
		{
			return AuthenticationModule.UseSessions ? Session.Drop() : new Result();
		}

		public bool IsPasswordMatch(string password)
		{
			// Without AllowEmptyPassword, an empty or null password never matches, whatever the
			// stored hash.
			if (!AllowEmptyPassword && string.IsNullOrEmpty(password))
				return false;
			return PasswordHash == ComputeHash(password);
		}

		public static T Get(string loginName)
		{
			return users.Get(loginName);
		}

		public static T GetOrCreate(string loginName)
		{
			T user = Get(loginName);
			if (user == null)
			{
				// A new unsaved user; it is not put in the login cache.
				user = new T();
				user.LoginName = loginName;
			}
			return user;
		}

		public static bool Exists(string loginName)
		{
			// Compares through the query, not through the case-insensitive cache used by Get.
			return Where(u => u.LoginName == loginName).Any();
		}

		protected string ComputeHash(string text)
		{
			// Example: text "secret", login "admin" and T in namespace App.Security hash
			// "secretADMINApp.Security".
			var salt = UseSimpleHashing ? "" : (LoginName.ToUpper() + typeof(T).Namespace);
			return ShaHash.ComputeBase64(text + salt);
		}

		protected override void OnBeforeSave(Result result)
		{
			// Integrated accounts get their hash from the derived text on every save, so they need
			// no typed password.
			if (IsLoginIntegrated(LoginName))
				Password = GetIntegratedPassword(LoginName);
			base.OnBeforeSave(result);
			if (string.IsNullOrWhiteSpace(LoginName))
				result.AddError("LoginName", Strings.LoginNameConnotBeEmpty);
			// Duplicate logins are checked only when inserting.
			if (IsNew && Exists(LoginName))
				result.AddError("LoginName", Strings.UserWithThisNameAlreadyExists);
			// the stored hash is salted with the login it was set under
			if (!IsNew && _newPassword == null && !UseSimpleHashing && !Where(u => u.Id == Id && u.LoginName == LoginName).Any())
				result.AddError("Password", Strings.PasswordRequiredForNewLoginName);
			// Password rules are skipped once any earlier check failed.
			if (result.Fail)
				return;
			if (AllowEmptyPassword)
			{
				// A new user with no or empty password, or a stored user set to "", keeps the hash
				// of "" and skips the rules.
				if (IsNew && string.IsNullOrEmpty(_newPassword) || !IsNew && _newPassword == "")
				{
					Password = null;
					return;
				}
			}
			var passwordMeetsRequirementsResult = PasswordMeetsRequirements(_newPassword, new PasswordRequirement());
			// For a new user without a password, and for any user whose new password breaks the
			// rules, the requirement result joins the save errors.
			var shouldValidatePassword = IsNew && (_newPassword == null || passwordMeetsRequirementsResult.Fail);
			var passwordChanged = _newPassword != null && passwordMeetsRequirementsResult.Fail;
			if (shouldValidatePassword || passwordChanged)
				result.Append(passwordMeetsRequirementsResult);
		}

		public static Result PasswordMeetsRequirements(string password, PasswordRequirement requirement)
		{
			var result = new Result();
			// With AllowEmptyPassword, an empty password skips the rules.
			if (!AllowEmptyPassword || !string.IsNullOrEmpty(password))
				result.Append(requirement.Validate(password));
			return result;
		}

		protected override void OnAfterSave(Result result)
		{
			base.OnAfterSave(result);
			// Child sets are saved only if loaded, after the user has its Id, with that Id written
			// into each row.
			if (_userRolePermissions != null)
			{
				UserRolePermissions.ForEach(urp => urp.User = this);
				result.Append(UserRolePermissions.Save());
			}
			if (_userRoles != null)
			{
				UserRoles.ForEach(ur => ur.UserId = Id);
				result.Append(UserRoles.Save());
			}
			ClearPermissionsCache();
		}

		private static string GetIntegratedPassword(string loginName)
		{
			return "integrated:" + loginName.ToLower();
		}

		protected override void OnBeforeDelete(Result result)
		{
			base.OnBeforeDelete(result);
			if (IsInSystemRole)
				result.AddError("Roles", Strings.ConnotDeleteSystemUser);
		}

		protected override void OnAfterDelete(Result result)
		{
			base.OnAfterDelete(result);
			// Removes the user's role links and permissions; these deletes run inside the delete's
			// transaction when one is used.
			DbObject<UserRole>.Where(ur => ur.UserId == Id).Delete();
			DbObject<RolePermission>.Where(rp => rp.UserId == Id).Delete();
		}

		public override string ToString()
		{
			return LoginName;
		}
	}

	[DbCache(CacheMode.UntilModified, 100000, 30 * 60)]
	public class Session : DbObject<Session>
	{
		/// <summary>
		/// The tick handler saves on every counter multiple of 10, and CleanUp treats rows not
		/// updated for 5 × 10 = 50 seconds as stale.
		/// </summary>
		public const int UpdateIntervalSeconds = 10;

		/// <summary>
		/// Counted only among sessions whose PId equals ProductId.
		/// </summary>
		public static int MaxSessions = int.MaxValue;

		public static int ProductId;

		[DbField]
		public DateTime Created { get; private set; }

		[DbField(FieldFlags.OptionalUpdate)]
		public DateTime Updated { get; private set; }

		[DbField(FieldFlags.OptionalUpdate)]
		public int UserId { get; private set; }

		[DbField]
		public string MachineName { get; private set; }

		[DbField]
		public string OsUserName { get; private set; }

		[DbField(FieldFlags.OptionalUpdate)]
		public int PId { get; private set; }

		private IUser _user;
		public IUser User
		{
			get { return _user; }
			set
			{
				_user = value;
				// A null user stores ZeroId.
				UserId = _user?.Id ?? ZeroId;
			}
		}

		[ThreadStatic]
		private static Session _current;
		public static Session Current
		{
			get { return _current; }
			private set
			{
				// Equality is by type and id, so an equal session changes nothing; clearing raises
				// UserLoggedOut with the old user first.
				if (Equals(_current, value)) return;
				if (value == null)
				{
					OnUserLoggedOut(_current.User);
					_current = null;
					return;
				}
				_current = value;
				OnUserLoggedOn(_current.User);
			}
		}

		public static IUser LoggedUser => IsUserLogged ? Current.User : null;
		public static bool IsUserLogged => Current != null;

		public static int Count => Where(s => s.PId == ProductId).Count();

		static Session()
		{
			Factory.Terminating += (s, a) => Drop();
			Factory.Tick += (s, e) =>
			                	{
			                		if (e.Counter % UpdateIntervalSeconds == 0)
										Update();
								};
		}

		public Session()
		{
			Created = Factory.DbNow;
			MachineName = Environment.MachineName;
		}

		/// <summary>
		/// Sessions are made only through Create.
		/// </summary>
		private Session([NotNull] IUser user) : this()
		{
			User = user;
			OsUserName = Environment.UserName;
			PId = ProductId;
		}

		public override Result Save()
		{
			// Uses database time: Created is stamped on insert, Updated on every save.
			var now = Factory.DbNow;
			if (IsNew)
				Created = now;
			Updated = now;
			return base.Save();
		}

		[ThreadStatic]
		private static bool _isUpdating;

		private static void Update()
		{
			// Thread-static guard against re-entry while the save runs.
			if (_isUpdating)
				return;
			if (Current == null)
				return;
			_isUpdating = true;
			try
			{
				// A row deleted by another process's CleanUp is inserted again.
				if (!Current.IsNew && Get(Current.Id) == null)
					  Current.SetNew();
				var result = Current.Save();
				if (result.Fail)
					  Factory.OnTrace(result);
			}
			catch (Exception ex)
			{
				Factory.OnTrace(new Result().AddError(ex));
			}
			CleanUp();
			_isUpdating = false;
		}

		public static void CleanUp()
		{
			try
			{
				var currentId = (Current != null ? Current.Id : ZeroId);
				var timeTreshold = Factory.DbNow.AddSeconds(-5*UpdateIntervalSeconds);
				// Example: the current session is kept; any other whose Updated is before now
				// minus 50 seconds is deleted.
				Where(session => session.Id != currentId && session.Updated < timeTreshold).Delete();
			}
			catch (Exception ex)
			{
				Factory.OnTrace(new Result().AddError(ex));
			}
		}

		public static Result Create(IUser user)
		{
			CleanUp();
			var result = new Result();
			// A null user logs the thread out without deleting its row.
			if (user == null)
			{
				Current = null;
				return result;
			}
			// Counted before dropping this thread's own session, so that session still counts
			// toward the limit.
			if (Count >= MaxSessions)
				return result.AddError("MaxSessions", Strings.SessionLimitExceeded);
			result += Drop();
			Current = new Session(user);
			result += Current.Save();
			return result;
		}

		public static Result Drop()
		{
			var result = new Result();
			if (Current != null)
			{
				// Current is cleared even when the delete fails.
				result += Current.Delete();
				Current = null;
			}
			return result;
		}

		public static event SessionEventHandler UserLoggedOn;
		public static event SessionEventHandler UserLoggedOut;

		private static void OnUserLoggedOn(IUser user)
		{
			UserLoggedOn?.Invoke(null, new SessionEventArgs(user));
		}

		private static void OnUserLoggedOut(IUser user)
		{
			UserLoggedOut?.Invoke(null, new SessionEventArgs(user));
		}

		public static Session Get([NotNull] IUser user)
		{
			var userId = user.Id;
			// The first session of the user, whatever its machine or product.
			return Get(s => s.UserId == userId);
		}
	}

	public class SessionEventArgs : EventArgs
	{
		public readonly IUser User;
		public SessionEventArgs(IUser user)
		{
			User = user;
		}
	}
}
