/*
 * Links a user to a role with a priority and manages those links. Add and Remove first validate
 * the user and role and then save or delete a link record. Priority lookups and updates find the
 * link with a database query. GetUserRoles reads from a static cache that maps each user id to
 * that user's link records. The cache is reset when link records change, when role records change,
 * or when Role.Changed fires.
 */
using System.Collections.Generic;
using System.Linq;
using Worm.Resource;

namespace Worm.Authentication
{
    public sealed class UserRole : DbObject<UserRole>
    {
       [DbField("UserId", FieldFlags.Indexed)]
       public int UserId
       {
           get; set;
       }

       [DbField("RoleId", FieldFlags.Indexed)]
       public int RoleId
       {
           get; set;
       }

       [DbField]
       public int Priority
       {
           get; set;
       }

       private Role role;

       public Role Role
       {
           get
           {
               // The role is loaded by RoleId once and then kept, so changing RoleId later does
               // not refresh it.
               return role ?? (role = Role.Get(RoleId));
           }
       }

       private IUser user;
       public T GetUser<T>() where T : UserBase<T>, new()
       {
           // The first loaded user is kept in an IUser field and cast to T on every call.
           return (T) (user ?? (user = UserBase<T>.Get(UserId)));
       }

       private static UserRole GetUserRole<T>(T user, Role role) where T : UserBase<T>, new()
       {
           var ur = Where(u => u.UserId == user.Id && u.RoleId == role.Id).Get();
           return ur;
       }

       internal static IEnumerable<Role> GetUserRoles<T>(T user) where T : UserBase<T>, new()
       {
           // Roles come from the cached arrays in load order, not sorted by Priority. A user with
           // no links gets an empty sequence rather than null.
           var ur = usersRoles.Get(user.Id);

           if(ur == null)
           {
               return Enumerable.Empty<Role>();
           }

           return ur.Select(ur1 => ur1.Role);
       }

       internal static IEnumerable<T> GetRoleUsers<T>(Role role) where T : UserBase<T>, new()
       {
           // Loads every link record for the role, then resolves each user through GetUser.
           return Where(ur => ur.RoleId == role.Id).Load().Select(ur => ur.GetUser<T>());
       }

       public static UserRole Get<T>(T user, Role role) where T :UserBase<T>, new()
       {
           return GetUserRole(user, role);
       }

       public static DbSet<UserRole> Load(IUser user)
       {
           // Unlike GetUserRoles, this goes to the database and sorts by Priority ascending.
           return Where(ur => ur.UserId == user.Id).OrderBy(ur=>ur.Priority).Load();
       }

       internal static Result SetPriority<T>(T user, Role role, int priority) where T :UserBase<T>, new()
       {
           var ur = Get(user, role);
           // A missing link is reported as an error and nothing is saved.
           if (ur == null)
               return new Result().AddError("UserRole", Resource.Strings.UserRoleDoesntExists);

           ur.Priority = priority;
           return ur.Save();
       }

       internal static int GetPriority<T>(T user, Role role) where T :UserBase<T>, new()
       {
           var ur = Get(user, role);
           // A user outside the role reads as priority 0, the same as a link whose priority was
           // never set.
           if (ur == null)
               return 0;

           return ur.Priority;
       }

       internal static Result Add<T>(T user, Role role, int priority) where T :UserBase<T>, new()
       {
           var result = Validate(user, role);
           if(result.Fail)
           {
               return result;
           }

           var ur = GetUserRole(user, role);

           // An existing link is left unchanged, and the priority argument is then ignored.
           if(ur == null)
           {
               ur = new UserRole {UserId = user.Id, RoleId = role.Id, Priority = priority};
               result += ur.Save();
               role.OnChanged();
           }
           else
           {
               result.AddInfo(Resource.Strings.UserAlreadyBelongedToRole);
           }

           return result;
       }

       internal static Result Remove<T>(T user, Role role) where T :UserBase<T>, new()
       {
           var result = Validate(user, role);
           if(result.Fail)
           {
               return result;
           }

           // Removal from any system role is refused unless AllowRemoveFromSystemRole allows it.
           if (Role.SystemRoles.Any(r => r.Id == role.Id) && !AllowRemoveFromSystemRole(user))
               return (result.AddError("Role", Resource.Strings.MustBeAtLeastOneSystemUser));

           var ur = GetUserRole(user, role);

           if(ur != null)
           {
               result += ur.Delete();
               role.OnChanged();
           }
           else
           {
               result.AddInfo(Resource.Strings.UserDoNotBelongedToRole);
           }

           return result;
       }

       private static Result Validate<T>(T user, Role role) where T :UserBase<T>, new()
       {
           var result = new Result();

           // Both checks always run, so one result can carry both errors.
           if(DbObject.IsNullOrNew(user))
           {
               result.AddError("User", Resource.Strings.UserIsNotValid);
           }

           if(DbObject.IsNullOrNew(role))
           {
               result.AddError("Role", Resource.Strings.RoleIsNotValid);
           }

           return result;
       }

       static bool AllowRemoveFromSystemRole<T>(UserBase<T> user) where T :UserBase<T>, new()
       {
           // A user outside every system role may always be removed. Otherwise membership entries
           // across all system roles are counted, so a user in two system roles counts twice. For
           // example, if this user is the only member of one system role, the count stops at 1 and
           // the method returns false.
           if (!(user.IsInSystemRole))
               return true;

           var count = 0;
           foreach (var userRole in Role.SystemRoles)
           {
               foreach (T systemUser in userRole.GetUsers<T>())
               {
                   count++;
                   if (count > 1)
                       return true;
               }
           }
           return false;
       }

        /// <summary>
        /// Init subscribes the three reset handlers, and Preload builds the map by grouping all
        /// link records by UserId into arrays.
        /// </summary>
        static readonly ICache<int, UserRole[]> usersRoles = new Cache<int, UserRole[]>().Init(() =>
        {
            ((TableAdapter)Adapter).ObjectChanged += delegate
            {
                usersRoles.Reset(false);
            };
            ((TableAdapter)DbObject<Role>.Adapter).ObjectChanged += delegate
            {
                usersRoles.Reset(false);
            };
            Role.Changed += (sender, args) => usersRoles.Reset(false);
        }).Preload(() => All().AsEnumerable().GroupBy(ur => ur.UserId).ToDictionary(g => g.Key, g => g.ToArray()));
    }
}
