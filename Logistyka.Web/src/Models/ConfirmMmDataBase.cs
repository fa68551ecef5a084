using System.Linq;
using Lorvirix.Manufacture.Business;

namespace Logistyka.Web.Models
{
    /// <summary>
    /// List of transfer documents awaiting confirmation of one ConfirmDocType.
    /// </summary>
    public abstract class ConfirmMmDataBase : StepData
    {
        private HMDocument[] _documents;

        public string DocumentType { get; set; }

        public string DocumentTypeName => WorkOrderDataBase.GetDocumentTypeName(DocumentType);

        public abstract ConfirmDocType DocType { get; }

        /// <summary>
        /// Documents whose Confirm is still ToConfrim; loaded once per instance.
        /// </summary>
        public HMDocument[] Documents => _documents ?? (_documents = HmDocumentExt.Load(new[] { new HmDocumentExt.ConfirmParam(DocType) }).ToArray());

        /// <summary>
        /// Reloads the list and drops the documents that have no ERP document any more.
        /// </summary>
        public void ClearDocs()
        {
            _documents = null;
            _documents = Documents.Where(d => d.StoreDocument != null).ToArray();
        }

        public override void MoveNext()
        {
            CurrentStep++;
        }
    }
}
