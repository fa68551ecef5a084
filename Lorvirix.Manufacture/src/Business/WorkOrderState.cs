using System.ComponentModel;

namespace Lorvirix.Manufacture.Business
{
    public enum WorkOrderState
    {
        [Description("Szkic")]
        Draft = 0,
        [Description("Utworzone")]
        Created = 1,
        [Description("Aktywne")]
        Active = 2,
        [Description("W realizacji")]
        InProgress = 3,
        [Description("Zakończone")]
        Ended = 4,
        [Description("Zwolnione")]
        Released = 5,
        [Description("Zamknięte")]
        Closed = 6
    }

    /// <summary>
    /// Names of the work order states under which older callers compare them.
    /// </summary>
    public static class WorkOrderStateEnum
    {
        public const WorkOrderState InProduction = WorkOrderState.InProgress;
    }
}
