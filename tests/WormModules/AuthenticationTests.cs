/*
 * Exercises users, roles, rights and sessions together. Roles and users hold AccessRights per
 * permission number, and a user's access draws on both its own rights and its roles' rights.
 * Saving or deleting an AuthorizedObject is checked against the logged user's rights, and Session
 * tracks log-ons up to a cap. Each test builds fresh tables first, and static Session settings are
 * restored in finally blocks.
 */
using System.Linq;
using Worm;
using Worm.Authentication;
using Xunit;

namespace Tests.WormModules
{
    /// <summary>
    /// The empty subclass is enough for these tests: UserBase supplies the login, password, rights
    /// and the static GetOrCreate, Get, LogOn and LogOut used below.
    /// </summary>
    [DbTable("ModUser")]
    public sealed class TerminalUser : UserBase<TerminalUser>
    {
    }

    /// <summary>
    /// The Permission attribute ties Memo to permission 77, so a Memo's save and delete are checked
    /// against the logged user's rights for that number.
    /// </summary>
    [DbTable("ModMemo")]
    [Permission(MemoPermission)]
    public sealed class Memo : AuthorizedObject<Memo>
    {
        public const int MemoPermission = 77;

        [DbField(100)] public string Text { get; set; }
    }

    [Collection("Worm")]
    public sealed class AuthenticationTests
    {
        /// <summary>
        /// A second permission number with no type behind it. It shows that rights set directly on
        /// the user are counted alongside the role's rights.
        /// </summary>
        private const int Other = 78;

        private static void CreateTables()
        {
            ModuleDatabase.Create("worm_test_mod_auth", new AuthenticationModule().RegisteredAdapters
                .Concat(new TableAdapter[] { DbObject<TerminalUser>.Adapter, DbObject<Memo>.Adapter }).ToArray());
        }

        /// <summary>
        /// GetOrCreate gives an unsaved user for an unknown login. The password rules are checked
        /// on Save, so a rejected password shows up here as a failed assertion.
        /// </summary>
        private static TerminalUser CreateUser(string login, string password)
        {
            var user = TerminalUser.GetOrCreate(login);
            user.Password = password;
            var saved = user.Save();
            Assert.True(saved.Succeed, saved.ToString());
            return user;
        }

        [Fact]
        public void UsersRolesRightsSessionsAndAuthorizedObjects()
        {
            CreateTables();
            var role = Role.GetOrCreate("Magazyn");
            Assert.True(role.Save().Succeed);
            Assert.True(role.Rights.Set(Memo.MemoPermission, AccessRights.Read | AccessRights.Create).Succeed);
            var user = CreateUser("jan", "tajne1");
            Assert.True(user.AddRole(role).Succeed);
            Assert.True(user.Rights.Set(Other, AccessRights.Create | AccessRights.Update).Succeed);

            // Read comes through the role, while Update on Other comes from the user's own rights.
            // The role grants Update on neither permission.
            Assert.True(user.HasAccess(Memo.MemoPermission, AccessRights.Read));
            Assert.False(user.HasAccess(Memo.MemoPermission, AccessRights.Update));
            Assert.True(user.HasAccess(Other, AccessRights.Update));
            // Rights.Get returns the flags exactly as they were set on the user: Create | Update.
            Assert.Equal(AccessRights.Create | AccessRights.Update, user.Rights.Get(Other));

            var memo = new Memo { Text = "Dostawa" };
            Assert.True(memo.Save().Fail);   // nobody logged on
            // A failed save leaves the object new, so the same instance can be inserted once
            // someone has logged on.
            Assert.True(memo.IsNew);

            var wrong = TerminalUser.LogOn("jan", "tajne2");
            // A wrong password fails without opening a session.
            Assert.True(wrong.Fail);
            Assert.False(Session.IsUserLogged);
            var logged = TerminalUser.LogOn("jan", "tajne1");
            Assert.True(logged.Succeed, logged.ToString());
            Assert.Equal("jan", Session.LoggedUser.LoginName);
            // One successful log-on gives exactly one session.
            Assert.Equal(1, Session.Count);

            // The role grants Read and Create: the memo is created, but not changed nor deleted.
            var saved = memo.Save();
            Assert.True(saved.Succeed, saved.ToString());
            // CreatedBy is filled from the logged user's login when the row is inserted.
            Assert.Equal("jan", DbObject<Memo>.Get(memo.Id).CreatedBy);
            memo.Text = "Wysyłka";
            Assert.True(memo.Save().Fail);
            Assert.True(memo.Delete().Fail);
            // The refused update never reached the table: a fresh Get still reads the original
            // text.
            Assert.Equal("Dostawa", DbObject<Memo>.Get(memo.Id).Text);

            // MaxSessions is static, so the finally puts it back. With a cap of 1 and jan already
            // logged on, a second Session.Create for ewa fails and jan stays the logged user.
            Session.MaxSessions = 1;
            try
            {
                var second = Session.Create(CreateUser("ewa", "haslo1"));
                Assert.True(second.Fail);
                Assert.Equal("jan", Session.LoggedUser.LoginName);
            }
            finally
            {
                Session.MaxSessions = int.MaxValue;
            }

            // Logging out ends the only session, bringing Count back to zero.
            Assert.True(TerminalUser.LogOut().Succeed);
            Assert.False(Session.IsUserLogged);
            Assert.Equal(0, Session.Count);
        }

        [Fact]
        public void RoleRightsGrantedDuringSessionReachLoggedUser()
        {
            CreateTables();
            var role = Role.GetOrCreate("Biuro");
            Assert.True(role.Save().Succeed);
            Assert.True(role.Rights.Set(Memo.MemoPermission, AccessRights.Read).Succeed);
            Assert.True(CreateUser("iza", "tajne1").AddRole(role).Succeed);
            Assert.True(TerminalUser.LogOn("iza", "tajne1").Succeed);
            try
            {
                Assert.True(new Memo { Text = "Przed" }.Save().Fail);
                // Create is granted on the role only after iza has logged on. The following save
                // succeeds, which shows that role rights changed during a session already apply to
                // the logged user.
                Assert.True(role.Rights.Set(Memo.MemoPermission, AccessRights.Create).Succeed);
                var saved = new Memo { Text = "Po" }.Save();
                Assert.True(saved.Succeed, saved.ToString());
            }
            finally
            {
                // Log-out happens in finally, so a failed assertion cannot leave iza's session
                // open for the next test, which would share the static Session.
                TerminalUser.LogOut();
            }
        }

        [Fact]
        public void PasswordHashModesAndRequirements()
        {
            CreateTables();
            // UseSimpleHashing is static. The finally turns it off again so that later tests hash
            // with salt.
            TerminalUser.UseSimpleHashing = true;
            try
            {
                CreateUser("adam", "Start1");
                Assert.True(TerminalUser.LogOn("adam", "Start1", false).Succeed);
                TerminalUser.UseSimpleHashing = false;
                Assert.True(TerminalUser.LogOn("adam", "Start1", false).Fail);   // salted hash differs
                CreateUser("olek", "Start1");
                Assert.True(TerminalUser.LogOn("olek", "Start1", false).Succeed);

                var renamed = TerminalUser.Get("olek");
                renamed.LoginName = "aleksander";
                Assert.True(renamed.Save().Fail);   // the hash is salted with the old login
                // A new password is hashed again with the new login, so the renamed user can be
                // saved and can log on.
                renamed.Password = "Start2";
                Assert.True(renamed.Save().Succeed);
                Assert.True(TerminalUser.LogOn("aleksander", "Start2", false).Succeed);
            }
            finally
            {
                TerminalUser.UseSimpleHashing = false;
            }

            var tooShort = TerminalUser.GetOrCreate("ala");
            tooShort.Password = "abc";
            // 'abc' breaks the password rules, so Save fails and the user stays unsaved.
            Assert.True(tooShort.Save().Fail);
            Assert.True(tooShort.IsNew);

            var requirement = new PasswordRequirement { RequiredDigits = true, RequiredMultiCaseLetters = true, MaximumPasswordLength = 8 };
            // 'abcdef' has no digit and no upper-case letter, giving two errors, one for each
            // broken rule.
            Assert.Equal(2, requirement.Validate("abcdef").Errors.Count);
            // Ten characters exceed the maximum of 8, and the word still has no upper-case letter.
            Assert.True(requirement.Validate("abcdefgh12").Fail);
            // 'Abcdef1' has seven characters, a digit and both letter cases, so it passes every
            // rule.
            Assert.True(requirement.Validate("Abcdef1").Succeed);
        }
    }
}
