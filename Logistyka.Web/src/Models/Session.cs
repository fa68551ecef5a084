/*
 * Ties the authentication session to a user. The constructor and Create start a session only when
 * none exists or it belongs to another user. Dispose drops the current session even if this object
 * did not create it, and the constructor and Dispose ignore any exception.
 */
using System;
using Worm;
using Worm.Authentication;

namespace Logistyka.Web.Models
{
    public class Session : IDisposable
    {
        public Session(IUser user)
        {
            try
            {
                if (Worm.Authentication.Session.Current == null || (Worm.Authentication.Session.Current.UserId != user.Id))
                {
                    Worm.Authentication.Session.Create(user);
                }
            }
            catch { }
        }

        public void Dispose()
        {
            try
            {
                Worm.Authentication.Session.Drop();
            }
            catch { }
        }

        public static Result Create(Lorvirix.Manufacture.Business.User user)
        {
            if (Worm.Authentication.Session.Current == null || Worm.Authentication.Session.Current.UserId != user.Id)
            {
                return Worm.Authentication.Session.Create(user);
            }
            return new Result();
        }
    }
}
