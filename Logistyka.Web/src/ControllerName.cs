namespace Logistyka.Web
{
    /// <summary>
    /// Names of controllers used in redirects.
    /// </summary>
    public enum ControllerName
    {
        Home
    }
}
