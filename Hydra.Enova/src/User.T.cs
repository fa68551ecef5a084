/*
 * Base for enova operator accounts read from the database, with login lookup, password
 * verification and password change. A login lookup searches the object cache first, ignoring case,
 * and only then queries the database. A password is verified by hashing the candidate through the
 * abstract GetPasswordHash with each of two static keyed algorithms and comparing the result with
 * the stored hash. A password change runs inside an enova session against the live operator or,
 * when none is found, a web user, and the object is reloaded afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Worm;
using Worm.Authentication;
using IUser = Worm.Authentication.IUser;

namespace Hydra.Enova
{
  public abstract class User<T> : DbObject<T>, IEnovaUser where T : User<T>, new()
  {
    private DbSet<UserRole> _userRoles;
    private DbSet<RolePermission> _userRolePermissions;

    #region Properties

    public string TypeName => GetType().FullName;
    [DbField] public Guid Guid { get; set; }
    [DbField("Name")] public string LoginName { get; set; }
    [DbField("Password")] public string PasswordHash { get; set; }
    [DbField] public string FullName { get; set; }
    [DbField("Locked")] public bool IsDisabled { get; set; }
    public string Name => FullName;

    #endregion
    #region StaticMethods

    /// <summary>
    /// Both keyed algorithms are static fields of the generic class, so each closed User&lt;T&gt;
    /// type shares one instance of each across all its password checks.
    /// </summary>
    private static readonly MACTripleDES passwordDes =
      new MACTripleDES(Encoding.ASCII.GetBytes("PLACEHOLDER-DES-KEY-24B!"));
    private static readonly HMACSHA256 passwordSha256 =
      new HMACSHA256(Encoding.ASCII.GetBytes("PLACEHOLDER-HMAC-SHA256-KEY"));

    public static T Get(string loginName, bool skipCache = false)
    {
      // With skipCache the cache step is skipped. The cache match ignores case, while the database
      // query compares with ==.
      var item = skipCache ? default : GetCached(u => string.Equals(u.LoginName, loginName, StringComparison.InvariantCultureIgnoreCase));
      if (item == null)
      {
        return Get(u => u.LoginName == loginName);
      }
      return item;
    }

    public static T GetOrCreate(string name)
    {
      // When no user has this login, returns a new unsaved T carrying only LoginName.
      var item = Get(name);
      if (item == null)
      {
        item = new T();
        item.LoginName = name;
      }
      return item;
    }

    #endregion
    #region Methods
    /// <summary>
    /// Subclasses define how a password is turned into the stored hash text using the supplied
    /// keyed algorithm.
    /// </summary>
    protected abstract string GetPasswordHash(string password, KeyedHashAlgorithm keyedAlgorithm);

    public override string ToString()
    {
      return LoginName;
    }

    /// <summary>
    /// A disabled user never matches. Otherwise the candidate matches if its hash under either
    /// algorithm equals PasswordHash, so both stored formats are accepted.
    /// </summary>
    public bool IsPasswordMatch(string password)
    {
      return !IsDisabled &&
             (GetPasswordHash(password, passwordDes) == PasswordHash ||
              GetPasswordHash(password, passwordSha256) == PasswordHash);
    }

    public Result ChangePassword(Hydra.Core.SessionCredential credential, string oldPassword, string newPassword)
    {
      var result = new Result();

      try
      {
        EnovaLoader.Load(null);

        // Operators are searched by LoginName first. A found operator must accept the old
        // password, and ResetPassword keeps its current PromptPassword setting.
        using (var session = EnovaLoader.CreateSession(credential, false, false, "ChangeUserPassword"))
        {
          using (var ts = session.Logout(true))
          {
            var eobj = Soneta.Business.Db.BusinessModule.GetInstance(session).Operators.ByName[LoginName];

            if (eobj != null)
            {
              if (eobj.IsValidPassword(oldPassword))
                eobj.ResetPassword(newPassword, eobj.PromptPassword);
              else
                throw new Exception("Nieprawidłowe stare hasło");
            }
            else
            {
              // Without an operator of that name, the web user login service is used. A missing
              // service throws, while a missing web user changes nothing and still ends without an
              // error.
              session.GetService<Soneta.Business.App.IWebUserLoginService>(out var ls, false);

              if (ls == null)
                throw new Exception("Niezarejestrowany serwis autoryzacji WebUser");

              var ewobj = ls.GetWebUser(LoginName);

              if (ewobj != null && ewobj.IsValidPassword(oldPassword))
                ewobj.ResetPassword(newPassword);
              else if (ewobj != null)
                throw new Exception("Nieprawidłowe stare hasło");
            }

            ts.Commit();
          }

          session.Save();
        }

        // Reload(true) runs only after the session is saved and disposed.
        Reload(true);
      }
      catch (Exception ex)
      {
        // Only the exception message is kept in the Result.
        result.AddError(ex.Message);
      }

      return result;
    }
    #endregion

    #region IUser Members

    public string Password { set { } }

    public IEnumerable<Role> Roles
    {
      get { yield break; }
    }

    public IEnumerable<Role> Units
    {
      get { yield break; }
    }

    /// <summary>
    /// Role rows for this user are loaded once and cached.
    /// </summary>
    public DbSet<UserRole> UserRoles => _userRoles ?? (_userRoles = UserRole.Load(this));

    public Permissions Permissions => null;

    /// <summary>
    /// Loads the RolePermission rows whose UserId field equals this user's Id on first access, then
    /// caches the set.
    /// </summary>
    public DbSet<RolePermission> UserRolePermissions =>
      _userRolePermissions ??
      (_userRolePermissions = new DbObjectSelector<RolePermission>(DbObject<RolePermission>.Adapter)
        .Where(DbObject<RolePermission>.Adapter.GetFieldDefByClrName("UserId"), this.Id)
        .Load());

    public bool IsInSystemRole => false;

    public Role CurrentUnit { get => null; set { } }

    public RightSet Rights => null;

    public bool IsLogged { get; set; }

    public int GetRolePriority(Role role)
    {
      return 0;
    }

    public Result SetRolePriority(Role role, int priority)
    {
      return null;
    }

    public bool HasAccessToAny(IEnumerable<int> permissions, AccessRights rights)
    {
      return HasAccess(0, rights);
    }

    public bool HasAccess(int permission, AccessRights rights)
    {
      return false;
    }

    public bool HasAccess(Enum permission, AccessRights rights)
    {
      return HasAccess(Convert.ToInt32(permission), rights);
    }

    public bool IsInRole(Role role)
    {
      return false;
    }

    public Result AddRole(Role role, int priority = 0)
    {
      return null;
    }

    public Result RemoveRole(Role role)
    {
      return null;
    }

    public void UpdatePermissions()
    {
    }

    public void ClearPermissionsCache()
    {
    }

    public Result LogOn(string login, string password, bool createSession)
    {
      return null;
    }

    public Result LogOut()
    {
      return null;
    }

    #endregion
  }
}
