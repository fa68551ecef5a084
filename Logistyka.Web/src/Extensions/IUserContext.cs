/*
 * Exposes a settable user and employee for the current context.
 */
using Lorvirix.Manufacture.Business;
using Worm.Authentication;

namespace Logistyka.Web.Extensions
{
    public interface IUserContext
    {
        IUser User { get; set; }
        Employee Employee { get; set; }
    }
}
