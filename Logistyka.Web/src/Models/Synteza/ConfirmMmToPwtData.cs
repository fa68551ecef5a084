namespace Logistyka.Web.Models.Synteza
{
    /// <summary>
    /// Transfer documents from production to the finished-goods store; the work order kind
    /// (ZP, ZPN, ZPZ) picks the document type.
    /// </summary>
    public class ConfirmMmToPwtData : ConfirmMmDataBase
    {
        public ConfirmMmToPwtData()
        {
        }

        public ConfirmMmToPwtData(string documentType)
        {
            DocumentType = documentType;
        }

        public override ConfirmDocType DocType
        {
            get
            {
                switch (DocumentType)
                {
                    case WorkOrderDataBase.SubProductDocumnetType:
                        return ConfirmDocType.SubWorkOrderMmPwt;
                    case WorkOrderDataBase.SetDocumnetType:
                        return ConfirmDocType.SetWorkOrderMmPwt;
                    default:
                        return ConfirmDocType.WorkOrderMmPwt;
                }
            }
        }
    }
}
