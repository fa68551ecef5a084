/*
 * Choice between the two modes below; Enova is value 0, the default.
 */
namespace Logistyka.Web
{
    public enum Mode
    {
        Enova,
        Forte
    }
}
