/*
 * Ways a user can be authenticated: Predefined, User or Employee.
 */
namespace Logistyka.Web
{
    public enum AuthenticationMode
    {
        Predefined,
        User,
        Employee
    }
}
