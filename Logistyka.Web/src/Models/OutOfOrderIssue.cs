/*
 * Collects lines for an RW stock issue that is not tied to a work order, and asks for the issue
 * purpose in an extra step. Saving writes a document from the lines with a positive taken
 * quantity, then creates its store document with the chosen purpose. It then clears the article
 * session data for this mode.
 */
using System.Linq;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.Models
{
    public class OutOfOrderIssue : WorkOrderReturnDataBase
    {
        public const int PurposeStepNo = 3;

        public OutOfOrderIssue()
        {
            // Mode decides the session key cleared after saving; with Rw that key ends in ".Rw".
            Mode = ReturnMode.Rw;
        }

        public string IssuePurpose { get; set; }

        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case 2:
                        return "Wybierz indeks lub Zapisz";
                    case PurposeStepNo:
                        return "Wybierz cel wydania";
                }
                return base.StepInfo;
            }
        }

        /// <summary>
        /// The purpose dictionary is loaded again on every access; the result is not cached.
        /// </summary>
        public DbSet<EnovaDictionary> Purposes => EnovaDictionary.Load("F.CelWydaniaRW");

        public Result Save()
        {
            var result = new Result();
            var hmDoc = new HMDocument
            {
                Date = Factory.DbNow,
                DocumentKind = HMDocumentKind.OutOfOrderIssue,
                Name = "RW",
                Description = "RW poza ZP",
                StoreId = WorkOrderDataBase.PwtStore.Id
            };
            var sdls = Lines.Where(sdl => sdl.TakenQty > 0).ToArray();
            // Lines with zero taken quantity are left out of the document.
            hmDoc.Lines.AddRange(CreateLines(sdls));

            result.Append(hmDoc.Save());
            // If the document save fails, the method returns before a store document is created.
            if (result.Fail) return result;

            var storeDoc = HMDocument.CreateStoreDocument(hmDoc);
            storeDoc.NativeFeatures[IssuePurposeFDef].Value = IssuePurpose;
            result.Append(HMDocument.SaveStoreDocument(hmDoc, storeDoc, Lorvirix.Manufacture.Business.DocumentState.New));
            // The session data is cleared even when the store document save above has failed.
            UserData.ClearData("ReturnPwt.Article." + Mode, WorkOrderDataBase.SessionKey);
            return result;
        }

        public override void MoveNext()
        {
            // Only step 2 moves to the purpose step; MoveNext does nothing on any other step,
            // including step 3.
            if (CurrentStep == 2)
            {
                CurrentStep++;
            }
        }
    }
}
