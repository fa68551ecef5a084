/*
 * Lists all session rows with their users attached. Each session's User is loaded by its UserId
 * through the adapter of the configured user type, one load per session. User is set to null when
 * the created object is not an ILorvirixUser or the load fails.
 */
using System.Collections.Generic;
using System.Linq;
using Worm.Authentication;
using Worm.Core;

namespace Worm.Ui.Core
{
    [InvisibleInBusinessObjectListAttribute]
    public class LoggedUser : DbObject<LoggedUser>
    {
        [DbField]
        private bool _fakeField;
        /// <summary>
        /// Wszystkie obecnie aktywne sesje
        /// </summary>
        public static IEnumerable<Session> Sessions
        {
            get
            {
                var sessions = DbObject<Session>.All().Load();
                foreach(var session in sessions)
                    session.User = GetUser(session.UserId);
                return sessions;
            }
        }

        private static IUser GetUser(int userId)
        {
            var user = Factory.GetTableAdapter(UserTemplateBase<UserView>.UserType).CreateObject() as ILorvirixUser;
            if(user == null)
                return null;
            return ((IDbObject)user).Load(userId).Succeed ? user : null;
        }
    }
}
