/*
 * How the documents of work order issues are made: the work order type gives the document
 * definitions, relations and stores; toBuffer leaves the documents in the ERP's buffer.
 */
namespace Lorvirix.Manufacture.Business
{
    public class IssueParams
    {
        public IssueParams(WorkOrderType workOrderType, bool toBuffer = false)
        {
            WorkOrderType = workOrderType;
            ToBuffer = toBuffer;
        }

        public WorkOrderType WorkOrderType { get; }

        public bool ToBuffer { get; }
    }
}
