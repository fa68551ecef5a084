/*
 * Confirms or rejects one MM transfer document. Approval or rejection depends on whether any of
 * its lots has a quantity that fails the check. Both paths reload the document, stop if another
 * workstation has already approved it, and run the change in a transaction. Approving moves the
 * linked store document to Approved. Rejecting deletes that store document, marks the document
 * rejected and moves every lot's quantity to the WIP reject location.
 */
using System;
using System.Linq;
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Location = Lorvirix.Manufacture.Location.Location;

namespace Logistyka.Web.Models
{
    public class MmDoc : StepData
    {
        private HMDocument _hmDocument;
        private DbSet<HMDocumentLot> _lots;

        public int DocId { get; set; }
        public string DocumentType { get; set; }
        public string DocumentTypeName => WorkOrderDataBase.GetDocumentTypeName(DocumentType);

        public string Store { get; set; }

        public HMDocument HmDocument => _hmDocument ?? (_hmDocument = DbObject<HMDocument>.Get(DocId));

        /// <summary>
        /// Lots are loaded once per instance, so HasWrongLines, and the moves made on rejection,
        /// use the lots as they were at first access.
        /// </summary>
        public DbSet<HMDocumentLot> Lots => _lots ?? (_lots = DbObject<HMDocumentLot>.Where(hml => hml.DocumentId == DocId).Load());

        public ConfirmDocType DocType { get; set; }
        public string DocName => HmDocument.Name;

        public bool HasWrongLines => Lots.Any(l => !l.IsQtyOk());

        /// <summary>
        /// There is only a single step, so there is nothing to advance.
        /// </summary>
        public override void MoveNext()
        {
        }

        public Result Save()
        {
            if (HasWrongLines)
            {
                return new Result().AddError("Nie można zatwierdzić MM, istnieją pozycje z niezgodną ilością.");
            }
            return SaveInternal(() => ConfirmDoc(HmDocument));
        }

        private Result SaveInternal(Func<Result> func)
        {
            var result = new Result();
            var hmDoc = HmDocument;
            // The reload picks up approval made elsewhere after this instance first read the
            // document, so the check below sees current state.
            hmDoc.Reload(true);
            if (hmDoc.IsApproved())
            {
                return result.AddError("Dokumument został już potwierdzony na innym stanowisku");
            }

            result.Append(func.InvokeInTransaction(true));
            return result;
        }

        private Result ConfirmDoc(HMDocument hmDoc)
        {
            var result = new Result();
            var storeDoc = hmDoc.StoreDocument;
            result.Append(storeDoc.ChangeState(Hydra.Enova.DocumentState.Approved));
            if (result.Succeed)
            {
                // The document is marked approved only after the store document has actually
                // changed state.
                hmDoc.SetConfirm(Confirm.Approved, null);
            }
            return result;
        }

        public Result Reject()
        {
            if (!HasWrongLines)
            {
                return new Result().AddError("Nie można odrzucić MM, nie zaznaczono pozycji z niezgodną ilością.");
            }
            return SaveInternal(() => Reject(HmDocument));
        }

        private Result Reject(HMDocument hmDoc)
        {
            var result = new Result();
            var storeDoc = hmDoc.StoreDocument;
            result.Append(storeDoc.Delete());
            if (result.Succeed)
            {
                hmDoc.SetConfirm(Confirm.Reject, null);
                // ForeignId is cleared along with the delete above, and the document is saved here
                // because that delete removes the store document it pointed to.
                hmDoc.ForeignId = 0;
                hmDoc.Save();
            }
            if (result.Fail) return result;
            // Move errors are appended to the same result, so a failed move is reported through
            // the result of the rejection.
            MoveToRejected(hmDoc, result);
            return result;
        }

        private void MoveToRejected(HMDocument hmDoc, Result interResult)
        {
            var location = Location.Get(Settings.Instance.WipRejectLocation);
            foreach (var hmDocLot in Lots)
            {
                // Each lot is resolved to a lot group in the document's store for that line's
                // article, then moved with no source location into the reject location.
                var lotGroup = hmDocLot.Lot.GetOrCreate(hmDoc.Store, hmDocLot.DocumentLine.ArticleId);
                interResult.Append(Location.Move(null, location, lotGroup, hmDocLot.Quantity));
            }
        }
    }
}
