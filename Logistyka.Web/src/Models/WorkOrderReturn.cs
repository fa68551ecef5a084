/*
 * Posts a return of taken stock. Within each line that has a taken quantity, the taken stocks are
 * grouped by lot shortcut, and each group becomes its own HM document, which is saved and then
 * posted with the location-moved state. Only after every document is written is each returned lot
 * moved to the configured WIP return location and, if a printer is set, labelled. The first
 * failing document stops the whole save.
 */
using System.Linq;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Worm.Ui.Core.Reports;
// ReSharper disable InconsistentNaming
// ReSharper disable All

namespace Logistyka.Web.Models
{
    public class WorkOrderReturn : WorkOrderReturnDataBase
    {
        /// <summary>
        /// Cached return location, read from settings on first use and reused for every later lot
        /// move.
        /// </summary>
        private Location _returnLocation;

        private Location ReturnLocation => _returnLocation ?? (_returnLocation = Location.Get(Settings.Instance.WipReturnLocation));

        public WorkOrderReturn() { }
        public WorkOrderReturn(string documentType)
        {
            Mode = ReturnMode.Mm;
            DocumentType = documentType;
        }

        public override string StepInfo
        {
            get
            {
                if (CurrentStep == 2)
                    return "Wybierz indeks lub Zapisz\r\nZeskanuj kod zlecenia aby filtrować";
                return base.StepInfo;
            }
        }

        public Result Save()
        {
            var result = new Result();
            // Only lines with a positive taken quantity are used, and the same array drives both
            // the document loop and the lot moves below.
            var documentLines = Lines.Where(sdl => sdl.TakenQty> 0).ToArray();
            foreach (var documentLine in documentLines)
            {
                // One document per distinct lot shortcut within a line: a line whose taken stocks
                // carry shortcuts X, X and Y gives two documents.
                foreach (var group in documentLine.Stocks.Where(s => s.TakenQty > 0).GroupBy( s => s.Shortcut))
                {
                    
                   
                    var doc = CreateHmDocument();
                    doc.Lines.Add(CreateLine(documentLine, group));
                    result.Append(doc.Save());
                    // Returning here skips the lot moves, labels and session cleanup, while
                    // documents saved in earlier iterations remain saved.
                    if (result.Fail) return result;
                    result.Append(
                        HMDocument.SaveStoreDocument(doc, null, DocumentState.LocationMoved));
                    if (result.Fail) return result;
                }
            }

            var printer = DeviceConfig.Current.Printer1;
            foreach (var stockChanged in documentLines.SelectMany(line => line.Stocks.Where(s => s.TakenQty > 0)))
            {
                // Unlike the document loop, a failed move is appended to the result but does not
                // stop the remaining moves.
                result.Append(Location.Move(null, ReturnLocation, stockChanged.Lot, stockChanged.TakenQty));
                // A label is printed only when Printer1 is configured, and the taken quantity is
                // passed to it as prQty.
                if (!string.IsNullOrEmpty(printer))
                    result.Append(stockChanged.Lot.QuickPrint("EtykietaZwrot", printer, new[] { new[] { "prQty", stockChanged.TakenQty.ToString() } }));
            }

            // Saved article data for this mode and session is cleared once every document has been
            // posted.
            UserData.ClearData("ReturnPwt.Article." + Mode, SessionKey);

            return result;
        }

        /// <summary>
        /// Builds an unsaved document header for the device's store and current database time; its
        /// kind follows the order mode.
        /// </summary>
        private static HMDocument CreateHmDocument()
        {
            var document = new HMDocument
            {
                ContractorId = DeviceConfig.Current.Store.Id,
                Date = Factory.DbNow,
                DocumentKind = Order.DocumentData.Mode == Order.DocumentType.Reservation
                    ? HMDocumentKind.Reservation
                    : HMDocumentKind.IncomeWz, //101 =reservation
                Name = Settings.MMToOrderDocumentDef.Shortcut,
                Description = "Zwrot z PwT",
                StoreId = PwtStore.Id

            };
            document.SetConfirm(Confirm.ToConfrim , ConfirmDocType.Return);
            return document;

        }
    }
}
