/*
 * Drives a step-by-step wizard that registers the output of a work order. The user enters the
 * order, then a lot number, the quantity, and a label count, and finally saves. `MoveNext` and
 * `MovePrev` skip the lot step for sub-product documents and the label step for product orders. An
 * extra edit step renames the package matching the old lot and then returns to the save step.
 * `Save` first checks remote locks. It then records the output issue, moves the order to a
 * quality-control custom state, and creates the matching input store document. For product orders
 * it also updates the package tied to the lot number.
 */
using System;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;
using Hydra.Enova;

namespace Logistyka.Web.Models
{
    public class WorkOrderOutput : WorkOrderOutputBase
    {
        public const int LotStepNo = 2;
        public const int QtyStepNo = 3;

        public const int LabelQtyStepNo = 4;

        public const int LastStepNo = 5;

        public const int EditDescStepNo = 6;

        private string _lotNumber;

        public WorkOrderOutput()
        {
        }

        public WorkOrderOutput(string documentType)
            : base(documentType)
        {
        }

        public decimal RegisteredQty
        {
            get
            {
                // Reads the `IssueQty` of the first output BOM line. Returns 0 when the order has
                // no output line.
                return (WorkOrder.BomLines.FirstOrDefault(b => b.Output))?.IssueQty ?? 0;
            }
        }

        public int LabelQty { get; set; }

        public int MaxQty { get; set; }

        public string IssueDescription { get; set; }

        public int ConfirmQuestionStep { get; set; }

        public bool PackageToClose { get; set; }

        /// <summary>
        /// information for a user what to do on the current step.
        /// </summary>
        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case QtyStepNo:
                        return "Podaj ilość";
                    case LotStepNo:
                        return !IsSetOrder ? "Podaj nr nastawu" : "Wprowadź nr partii zestawu";
                    case LabelQtyStepNo:
                        return "Podaj liczbę etykiet";
                    case LastStepNo:
                        return "Zapisz lub cofnij i zmień";

                    case EditDescStepNo:
                        return "Wprowadź numer partii";
                    default:
                        return base.StepInfo;
                }
            }
        }

        public string LotNumber
        {
            get
            {
                // Falls back to `IssueDescription` until a lot number is explicitly set.
                return _lotNumber ?? _lotNumber ?? IssueDescription;
            }
            set
            {
                _lotNumber = value;
            }
        }

        protected override Package Package
        {
            get
            {
                // Looks up the package whose shortcut equals the current lot number. Returns null
                // when none matches, which the callers below handle with `?.`.
                return WorkOrder.WorkOrderLine.Packages.FirstOrDefault(p => p.Shortcut == LotNumber);
            }
        }

        protected internal override Result Valid()
        {
            Result result = new Result();
            bool isSubProductOrder = IsSubProductOrder;
            switch (CurrentStep)
            {
                case InputStepNo:
                    result = base.Valid();
                    // For sub-product orders with no description, a lot number is generated
                    // automatically. `SetLotNumber` may add errors to the same result.
                    if (result.Succeed && string.IsNullOrEmpty(IssueDescription) && isSubProductOrder)
                    {
                        SetLotNumber(result);
                    }

                    break;
                case QtyStepNo:
                    if (IssueQty <= 0)
                    {
                        result.AddError("Ilość musi być większa od 0");
                    }

                    break;
                case LotStepNo:
                    // An empty lot is rejected only for product or set orders; other order kinds
                    // pass this step with an empty description.
                    if (string.IsNullOrEmpty(IssueDescription))
                    {
                        if (IsProductOrder)
                        {
                            result.AddError("Nie wybrano partii");
                        }
                        if (IsSetOrder)
                        {
                            result.AddError("Nie wprowadzono partii");
                        }

                    }

                    break;

                default:
                    result = base.Valid();
                    break;
            }

            // Runs after the switch, so it also applies after a lot number was just generated.
            // Every input BOM line must already have a non-zero issued quantity.
            if (result.Succeed && CurrentStep == InputStepNo && isSubProductOrder)
            {
                if (WorkOrder.BomLines.Where(bl => bl.Input).Any(bl => bl.IssueQty == decimal.Zero))
                {
                    result.AddError("Nie zarejestrowano zużycia dla wszystkich składników które wchodzą w skład tego nastawu !!");
                }
            }
            return result;
        }


        internal void SetLotNumber(Result result)
        {
            // Assigns the generated shortcut only if neither validation nor `GetLotNumber` has
            // recorded an error.
            var shortcut = GetLotNumber("", result);
            if (result.Succeed)
            {
                IssueDescription = shortcut;
            }
        }

        public override void MoveNext()
        {
            IsValid = Valid().Succeed;

            // The upper bound keeps the edit step (6) unreachable by stepping. It is entered only
            // by setting `CurrentStep` directly.
            if (CurrentStep < LastStepNo && IsValid)
            {
                CurrentStep++;
            }

            // Sub-product documents skip the lot step (2 goes to 3).
            if (DocumentType == SubProductDocumnetType && IsValid && CurrentStep == LotStepNo)
            {
                CurrentStep++;
            }

            // Product orders skip the label step. For example, a valid move from step 3 lands on 4
            // and then on 5.
            if (IsProductOrder && IsValid && CurrentStep == LabelQtyStepNo)
            {
                CurrentStep++;
            }

            // When leaving the edit step, this runs regardless of `IsValid`. It applies only when
            // an explicit lot number differs from the description; an unset lot number equals the
            // description through the fallback in `LotNumber`.
            if (CurrentStep == EditDescStepNo)
            {
                if (LotNumber != IssueDescription)
                {
                    // Looks up the package under the old lot, i.e. the current `IssueDescription`,
                    // and renames it to the new lot number.
                    var package = WorkOrder.WorkOrderLine.Packages.FirstOrDefault(p => p.Shortcut == IssueDescription);
                    if (package != null)
                    {
                        package.Shortcut = LotNumber;
                        package.Save();
                    }

                    IssueDescription = LotNumber;
                }

                CurrentStep = LastStepNo;
            }
        }

        public override void MovePrev()
        {
            // The skips below mirror those in `MoveNext`, so a product order at step 5 goes back
            // to 4 and then to 3. They depend on `IsValid` left over from the last `MoveNext`.
            base.MovePrev();

            if (DocumentType == SubProductDocumnetType && IsValid && CurrentStep == LotStepNo)
            {
                CurrentStep--;
            }

            if (IsProductOrder && IsValid && CurrentStep == LabelQtyStepNo)
            {
                CurrentStep--;
            }
        }

        public Result Save()
        {
            // Lock problems stop the save before anything is written.
            var result = ValidateLocks();
            if (result.Fail)
            {
                return result;
            }

            var workOrder = WorkOrder;
            var bomLine = WorkOrderLine.BomLines.FirstOrDefault(bl => bl.Output);

            // Records the output quantity with zero scrap. Product orders use the lot number as
            // the issue description; other orders use `IssueDescription`.
            var output = CreateIssue(bomLine, Convert.ToDecimal(IssueQty), 0M, IsProductOrder ? LotNumber : IssueDescription);
            output.Lot = output.Description;
            if (!IsSetOrder)
            {
                // Outputs of non-set orders are placed in the quality-control store named in
                // settings.
                output.Store = Hydra.Enova.NamedEnovaObject<Hydra.Enova.Store>.Get(Settings.Instance.QualityControlStore);
            }

            result = output.Save();

            // Reloads the order lines whether or not the output save succeeded.
            workOrder.Lines.Reload();

            if (result.Succeed)
            {
                if (IsProductOrder)
                {
                    // Reads the package feature before a possible close, so the quantity update
                    // below still targets the same package.
                    var issueQtyFeature = Package?.Features[IssueQtyFDef];
                    

                    if (PackageToClose)
                    {
                        result += ClosePackage();
                    }

                    // Adds this output's quantity to the package's running issued quantity.
                    // Nothing is written when there is no matching package.
                    result += issueQtyFeature?.SetValue(issueQtyFeature.GetValue<int>() + IssueQty).Save();
                    result.Append(CreateOutputIssues());
                }

                // Creates the "FinishedQualityControl" custom state, with the Ended work order
                // state, the first time it is needed.
                var finishedQualityControl = WorkOrderCustomState.Get("FinishedQualityControl");
                if (finishedQualityControl == null)
                {
                    finishedQualityControl = new WorkOrderCustomState
                    {
                        Shortcut = "FinishedQualityControl",
                        Name = "W kontroli",
                        WorkOrderState = WorkOrderState.Ended
                    };
                    result += finishedQualityControl.Save();
                }

                workOrder.WorkOrderCustomState = finishedQualityControl;
                result += workOrder.Save();
                // The saved output issue is returned in `Data`. The input store document is then
                // built into the store the output was assigned to.
                result.Data = output;

                result.Append(HMDocument.CreateIssueInputDocument(
                    new IssueParams(workOrder.WorkOrderType, false), new[] { output }, workOrder, output.Store));
            }

            return result;
        }

        private Result ValidateLocks()
        {
            // Collects an error for each remotely locked object (order, order line, manufacture)
            // instead of stopping at the first.
            var result = new Result();
            if (WorkOrder.IsRemotelyLocked)
            {
                result.AddError($"Zlecenie {WorkOrder}: {WorkOrder.LockInfo}.");
            }

            if (WorkOrderLine.IsRemotelyLocked)
            {
                result.AddError($"Pozycja zlecenia {WorkOrderLine}: {WorkOrderLine.LockInfo}.");
            }

            if (WorkOrderLine.Manufacture.IsRemotelyLocked)
            {
                result.AddError($"{WorkOrderLine.Manufacture}: {WorkOrderLine.Manufacture.LockInfo}.");
            }

            return result;
        }

        public Result ClosePackage()
        {
            // Returns null when no package matches the lot number.
            var done = Package?.Features[DoneFDef];
            return done?.SetValue(true).Save();
        }

    }
}
