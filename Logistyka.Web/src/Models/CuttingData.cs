/*
 * Runs a five-step scanner wizard that records cutting consumption against a work order: scan the
 * order, enter the produced quantity, pick a lot, enter the label count, then save. CurrentStep,
 * IsValid and ScanedCode come from StepData. MoveNext validates the current step through Valid and
 * advances only when it passes. WorkOrder and Lot are cached on first read, and InputLine and
 * QtyToIssue are derived from them. Save writes an output issue with a newly built lot text and an
 * input issue tied to the chosen lot, then may print labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Ui.Core;
using Worm.Ui.Core.Reports;

namespace Logistyka.Web.Models
{
    /// <summary>
    /// Dane do rejestrowania zużycia rozkroju na skanerze
    /// UWAGA: to nie jest operacja magazynowa MM. Jest magazyn wirtualny i czyste zużycie do obliczania kosztu.
    /// </summary>
    public class CuttingData : StepData
    {
        /// <summary>
        /// Step numbers must stay consecutive, because MoveNext advances by incrementing
        /// CurrentStep up to LastStepNo.
        /// </summary>
        public const int
            WorkOrderStepNo = 1,
            QtyStepNo = 2,
            LotStepNo = 3,
            LabelQtyStepNo = 4,
            LastStepNo = 5;

        /// <summary>
        /// Splits a lot shortcut into text before a whitespace and a bracketed tail. For "ABC [X1]"
        /// the atest group is "[X1]", brackets included.
        /// </summary>
        private static readonly Regex __lotRegex = new Regex(@"(?<date>.*)\s(?<atest>\[.*\])");

        /// <summary>
        /// Shared by all instances and filled on first use of PwtStore.
        /// </summary>
        private static Store _pwtStore;

        /// <summary>
        /// Cached on first read of WorkOrder; changing WorkOrderId afterwards does not refresh it
        /// on this instance.
        /// </summary>
        private WorkOrder _workOrder;

        /// <summary>
        /// Cached on first read of Lot; later changes to LotShortcut are not reflected.
        /// </summary>
        private LotGroup _lot;

        private static Store PwtStore
        {
            get { return _pwtStore ?? (_pwtStore = NamedEnovaObject<Store>.Get("Pwt")); }
        }

        public int WorkOrderId { get; set; }

        public WorkOrder WorkOrder
        {
            get { return _workOrder ?? (_workOrder = DbObject<WorkOrder>.GetOrCreate(WorkOrderId)); }
        }

        public Item Item
        {
            // For an unknown order this returns an empty Item instead of touching the order's
            // line.
            get { return WorkOrder.IsNew ? new Item() : WorkOrderLine.Item; }
        }

        private WorkOrderLine WorkOrderLine
        {
            get { return WorkOrder.WorkOrderLine; }
        }

        public BOMLine InputLine
        {
            // First BOM line flagged as input. It is null when there is none, which step 1
            // validation reports.
            get { return WorkOrder?.BomLines.FirstOrDefault(bl => bl.Input); }
        }

        public decimal Quantity { get; set; }

        public decimal QtyToIssue
        {
            // Scales the input line quantity by produced over planned quantity. For example, input
            // 10, Quantity 3 and PlanQty 5 give 10*3/5 = 6. If InputLine or WorkOrderLine is null,
            // the null carries through and the result is 0.
            get { return (InputLine?.Quantity*Quantity)/WorkOrderLine?.PlanQty ?? 0m; }
        }

        public int? LabelQty { get; set; }

        public string LotShortcut { get; set; }

        public LotGroup Lot
        {
            get { return _lot ?? (_lot = LotExtensions.GetOrCreate(LotShortcut, PwtStore, InputLine.Item.ArticleId)); }
        }

        public IEnumerable<LotGroup> Lots
        {
            get
            {
                // Requires InputLine to be present, which step 1 validation guarantees before the
                // lot step is reached.
                var storeId = PwtStore.Id;
                var articleId = InputLine.Item.ArticleId;
                // Available and StoreId are not columns: the lots with stock in the store are chosen after the load.
                return LotGroup.Where(l => l.ArticleId == articleId).Load().Where(l => l.Stocks.Any(s => s.StoreId == storeId && s.Quantity > 0));
            }
        }

        public override string StepInfo
        {
            get
            {
                // Gives the prompt for the current step, or an empty string for any other value.
                switch (CurrentStep)
                {
                    case WorkOrderStepNo: return "Zeskanuj kod zlecenia";
                    case QtyStepNo: return "Podaj ilość wykonaną";
                    case LotStepNo: return "Wybierz partię";
                    case LabelQtyStepNo: return "Wprowadź ilość etykiet, 0 aby pominąć";
                    case LastStepNo: return "Zapisz lub cofnij i zmień";
                    default: return string.Empty;
                }
            }
        }

        public override string StepError
        {
            // Validation runs again on every read, so the text always matches the current step and
            // values.
            get { return Valid().ToString(); }
        }

        protected internal Result Valid()
        {
            // Only the current step is checked; steps 4 and 5 have no rules and always succeed.
            var result = new Result();
            switch (CurrentStep)
            {
                case WorkOrderStepNo:
                    if (WorkOrder.IsNew)
                    {
                        result.AddError("Błędne zlecenie " + ScanedCode);
                    }
                    // Checked only after the order was found, so an unknown order reports a single
                    // error.
                    if (result.Succeed && InputLine == null)
                    {
                        result.AddError("Brak składnika wejściowego w strukturze zlecenia " + WorkOrder.Shortcut);
                    }
                    break;
                case QtyStepNo:
                    if (Quantity <= 0)
                    {
                        result.AddError("Ilość musi być większa od 0");
                    }
                    break;
                case LotStepNo:
                    if (Lot.IsNew)
                    {
                        result.AddError("Nie wybrano partii");
                    }
                    // Runs even when no lot was chosen, so a missing lot can report both errors.
                    // The comparison is done in double.
                    if (Lot.Available < (double) QtyToIssue)
                    {
                        result.AddError("Ilość zużyta większa niż ilość dostępna w dostawie");
                    }
                    break;
            }

            return result;
        }

        public override void MoveNext()
        {
            // IsValid is refreshed even on the last step, where CurrentStep no longer changes.
            IsValid = Valid().Succeed;
            if (CurrentStep < LastStepNo && IsValid)
            {
                CurrentStep++;
            }
        }

        public Result Save()
        {
            // Save does not call Valid again; it relies on the wizard having passed each step.
            var workOrderType = WorkOrder.WorkOrderType;
            var result = new Result();
            // Output record: the first output BOM line of the order line, booked to the order
            // type's input store with the produced Quantity.
            var outputLine = CreateWorkOrderIssue(workOrderType.InputStore, WorkOrderLine.BomLines.FirstOrDefault(bl => bl.Output), Quantity);
            var match = __lotRegex.Match(Lot.Shortcut);
            // New lot text is the current time to the second as yyMMddHHmmss. If the chosen lot
            // matches the regex, its bracketed tail is appended after a space.
            outputLine.Lot = string.Format("{0:yyMMddHHmmss}", DateTime.Now) + (match.Success ? " " + match.Groups["atest"].Value : string.Empty);
            // Both saves run whatever the first outcome is; result collects errors from both.
            result.Append(outputLine.Save());
            var inputLine = InputLine;
            // Input record uses QtyToIssue and carries one LotIssue that ties the consumed
            // quantity to the chosen lot.
            var workOrderIssue = CreateWorkOrderIssue(inputLine.Store, inputLine, QtyToIssue);
            workOrderIssue.LotIssues.Add(new LotIssue
            {
                LotGroup = Lot,
                Quantity = QtyToIssue,
                Item = inputLine.Item
            });

            result.Append(workOrderIssue.Save());
            // Labels are printed only when every save succeeded and LabelQty is positive; null or
            // 0 skips printing.
            if (result.Succeed && LabelQty != null && LabelQty > 0)
            {
                ReportHelper.QuickPrint(outputLine, "PwRozkrój", DeviceConfig.Current.Printer1, null, LabelQty);
            }
            return result;
        }

        /// <summary>
        /// Builds an unsaved issue that copies the BOM line's item, flags and unit, dated now.
        /// </summary>
        private WorkOrderIssue CreateWorkOrderIssue(Store store, BOMLine bomLine, decimal issueQty)
        {
            return new WorkOrderIssue
            {
                BOMLineId = bomLine.Id,
                Item = bomLine.Item,
                IssueQty = issueQty,
                IssueDate = DateTime.Now,
                Output = bomLine.Output,
                Input = bomLine.Input,
                Um = bomLine.Um,
                WorkOrder = WorkOrder,
                WorkOrderLine = WorkOrderLine,
                StoreId = store.Id
            };
        }
    }
}
