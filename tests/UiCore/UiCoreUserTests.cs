/*
 * Checks, on a fresh database, the master user and PIN handling of a user type built on
 * LorvirixUser, then the copying of a user and of a role with their rights. The tables of the
 * authentication and settings modules and the operator's own table are created first, because
 * every later call reads or writes them.
 */
using System.Linq;
using Tests.Worm;
using Worm;
using Worm.Authentication;
using Worm.Settings;
using Worm.Ui.Core;
using Xunit;

namespace Tests.UiCore
{
    /// <summary>
    /// A user type with no members of its own, stored in the UiOperator table, so the generic user
    /// behaviour can be run against it.
    /// </summary>
    [DbTable("UiOperator")]
    public sealed class Operator : LorvirixUser<Operator>
    {
    }

    [Collection("Worm")]
    public sealed class UiCoreUserTests
    {
        [Fact]
        public void LorvirixUserPinCopyMasterAndRoleCopy()
        {
            var provider = WormFixture.CreateDatabase("worm_test_uicore_users");
            foreach (var adapter in new AuthenticationModule().RegisteredAdapters.Concat(new SettingsModule().RegisteredAdapters)
                         .Concat(new TableAdapter[] {DbObject<Operator>.Adapter}))
            {
                adapter.Provider = provider;
                Assert.True(adapter.CreateTable().Succeed, adapter.TableName);
            }

            // The result's text carries the generated master password; the password check below
            // cuts it out from between "with password '" and the next quote.
            var master = new Result();
            Assert.True(Operator.GetOrCreateMasterUser(master), master.ToString());
            // A second call returns false because the master user already exists.
            Assert.False(Operator.GetOrCreateMasterUser(new Result()));
            var admin = Operator.Get(Operator.DefaultMasterLoginName);
            Assert.True(admin.IsInSystemRole);
            // The master password is the generated one, so the plain word "admin" does not match
            // it.
            Assert.False(admin.IsPasswordMatch("admin"));
            Assert.True(admin.IsPasswordMatch(master.ToString().Split(new[] { "with password '" }, System.StringSplitOptions.None)[1].Split('\'')[0]));
            Assert.True(admin.Delete().Fail);

            var user = new Operator {LoginName = "nowak", Name = "Jan Nowak", Password = "Haslo123"};
            user.Pin = "4321";
            Assert.True(user.Save().Succeed);
            var loaded = Operator.Get("nowak");
            Assert.True(loaded.IsPinMatch("4321"));
            Assert.False(loaded.IsPinMatch("1234"));
            Assert.False(loaded.IsPinMatch(""));
            // The stored Pin differs from the plain value, so a PIN can only be checked through
            // IsPinMatch.
            Assert.NotEqual("4321", loaded.Pin);

            var role = Role.GetOrCreate("Lakiernia");
            Assert.True(role.Save().Succeed);
            Assert.True(role.Rights.Set(10002, AccessRights.Read).Succeed);
            Assert.True(loaded.AddRole(role).Succeed);
            Assert.True(loaded.Rights.Set(10003, AccessRights.Read | AccessRights.Update).Succeed);
            // The copy's login name gets the "Kopia " prefix; the user, its roles and its role
            // permissions are saved one after another before the reloaded copy is checked for both
            // the role right and the direct right.
            var copy = (Operator) loaded.CreateCopy().Data;
            Assert.Equal("Kopia nowak", copy.LoginName);
            Assert.True(copy.Save().Succeed);
            Assert.True(copy.UserRoles.Save().Succeed);
            Assert.True(copy.UserRolePermissions.Save().Succeed);
            var reloaded = Operator.Get("Kopia nowak");
            Assert.True(reloaded.HasAccess(10002, AccessRights.Read));
            Assert.True(reloaded.HasAccess(10003, AccessRights.Update));

            // The role copy stays new and unsaved, and each copied permission points back to the
            // copy rather than to the source role.
            var roleCopy = (Role) RoleHelper.CreateRoleCopy(role).Data;
            Assert.Equal("Kopia Lakiernia", roleCopy.Name);
            Assert.True(roleCopy.IsNew);
            Assert.Equal(role.Permissions.Count, roleCopy.Permissions.Count);
            Assert.All(roleCopy.Permissions.Values, p => Assert.Same(roleCopy, p.Role));
        }
    }
}
