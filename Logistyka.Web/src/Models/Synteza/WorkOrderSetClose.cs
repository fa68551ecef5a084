namespace Logistyka.Web.Models.Synteza
{
    /// <summary>
    /// Close of a set work order (ZPZ).
    /// </summary>
    public class WorkOrderSetClose : WorkOrderClose
    {
        public WorkOrderSetClose() : base(SetDocumnetType)
        {
        }
    }
}
