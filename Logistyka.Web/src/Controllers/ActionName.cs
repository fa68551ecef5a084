namespace Logistyka.Web.Controllers
{
    /// <summary>
    /// Names of the time registration actions, for redirects and views.
    /// </summary>
    public enum ActionName
    {
        Index,
        AddEmployee,
        SelectAction,
        ChooseOperation,
        Machine,
        Register,
        Scrap,
        Event
    }
}
