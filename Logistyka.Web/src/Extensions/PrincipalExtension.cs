/*
 * Links the forms-authentication principal to business users and employees. LogOn writes an
 * encrypted ticket whose UserData holds "employeeId,employeeName", or nothing when no employee is
 * given. The employee helpers later read it back through GetUserDataParams. BusUser looks up the
 * user by identity name and signs out when that user no longer exists; IsUserLogged and HasAccess
 * build on it.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using Lorvirix.Manufacture.Business;
using Worm.Authentication;

namespace Logistyka.Web.Extensions
{
    public static class PrincipalExtension
    {
        public static User BusUser(this IPrincipal principal)
        {
            if (!principal.Identity.IsAuthenticated) return null;

            var user = User.Get(principal.Identity.Name);
            
            // An authenticated name with no matching user triggers a sign-out, but this call still
            // returns null.
            if (user == null)
                principal.LogOut();

            return user;
        }

        public static int BusEmployeeId(this IPrincipal principal)
        {
            var parameters = principal.GetUserDataParams();

            // Needs exactly two comma-separated parts, so empty user data or a name containing a
            // comma yields 0. A first part that is not a number also gives 0 through TryParse.
            if (parameters == null || parameters.Length != 2)
            {
                return 0;
            }
            else
            {
                int.TryParse(parameters[0], out var emplId);
                return emplId;
            }
        }

        public static Employee BusEmployee(this IPrincipal principal)
        {
            var emplId = principal.BusEmployeeId();

            // Ids of 0 or below are never looked up, so no employee is returned for them.
            return emplId <= 0 ? null : Employee.Get(emplId);
        }

        public static string[] GetUserDataParams(this IPrincipal principal)
        {
            // Assumes an authenticated identity is a FormsIdentity; an anonymous principal gives
            // null.
            return principal.Identity.IsAuthenticated ? ((FormsIdentity)principal.Identity).Ticket.UserData.Split(',') : null;
        }

        public static string BusEmployeeName(this IPrincipal principal)
        {
            var parameters = principal.GetUserDataParams();

            // Same two-part rule as BusEmployeeId; for example, "12,Name" yields "Name".
            if (parameters == null || parameters.Length != 2)
            {
                return string.Empty;
            }
            else
            {
                return parameters[1];
            }
        }

        public static void LogOn(this IPrincipal principal, User user, Employee emplpoyee = null)
        {
            // Ticket version 2, not persistent, and expiring SessionTimeout minutes after now. The
            // user data is "id,name" or empty.
            var userData = emplpoyee != null ? emplpoyee.Id + "," + emplpoyee.EmployeeName : string.Empty;
            var ticket = new FormsAuthenticationTicket(
                2,
                user.LoginName,
                DateTime.Now,
                DateTime.Now.AddMinutes(Settings.Instance.SessionTimeout),
                false,
                userData);

            // The cookie's name, path and domain come from the forms configuration, and its value
            // is replaced with the encrypted custom ticket so the user data travels with it.
            var cookie = FormsAuthentication.GetAuthCookie(user.LoginName, false);
            cookie.Value = FormsAuthentication.Encrypt(ticket);
            HttpContext.Current.Response.Cookies.Add(cookie);
        }

        public static void LogOut(this IPrincipal principal)
        {
            FormsAuthentication.SignOut();
        }

        public static bool IsUserLogged(this IPrincipal principal)
        {
            return principal.Identity.IsAuthenticated && principal.BusUser() != null;
        }

        public static bool HasAccess(this IPrincipal principal, Permission permission, AccessRights right)
        {
            var emplUser = principal.BusUser();
            return emplUser != null && emplUser.HasAccess(permission, right);
        }
    }
}
