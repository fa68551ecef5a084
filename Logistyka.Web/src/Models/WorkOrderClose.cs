/*
 * Builds the closing step of a work order, in which materials consumed by the order are settled.
 * `Lines` is built once from the order's input issues, with one line per item. Each line compares
 * the quantity the BOM expects for the produced output with the quantity actually issued, and tags
 * the result by the item's tolerance. `SetIssueQuantity` writes entered quantities onto those
 * cached lines. Navigation stops at `LastStepNo`, where validation only requires that at least one
 * line exists. `Save` then marks the order as finished in store and closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;

namespace Logistyka.Web.Models
{
    public class WorkOrderClose : WorkOrderDataBase
    {
        public const int LastStepNo = 2;
        public const int EditStepNo = 3;
        private const string InStoreCustomStateName = "FinishedInStore";

        /// <summary>
        /// Cached result of `Lines`; once filled it is reused, so later changes to the order's
        /// issues are not picked up.
        /// </summary>
        protected IEnumerable<CloseLineData> _lines;
        private CloseLineData _currentLine;

        public WorkOrderClose()
        {
        }

        public WorkOrderClose(string documentType)
            : base(documentType)
        {
        }

        public virtual IEnumerable<CloseLineData> Lines
        {
            get
            {
                // A new order has no stored issues yet, so no lines are produced and nothing is
                // cached.
                if (WorkOrder.IsNew)
                {
                    return Enumerable.Empty<CloseLineData>();
                }

                // Product orders take only issues already tied to a store document; other orders
                // take only issues with no store document (`ZeroId`).
                return _lines ?? (_lines = WorkOrder.Issues
                        .Where(iss => iss.Input && (IsProductOrder ? iss.StoreDocumentId > 0 : iss.StoreDocumentId == DbObject.ZeroId))
                        .GroupBy(iss => iss.Item)
                        .Select(isg =>
                        {
                            var item = isg.Key;
                            // Item, BOM line and unit come from the group's first issue, while
                            // planned and scrap quantities are summed over the whole group.
                            var issue = isg.First();
                            var bomLine = issue.BOMLine;
                            
                            // Scales the BOM quantity per batch to the output quantity. For
                            // example, Quantity 5, BatchSize 10 and OutIssueQty 3 give 1.5. A
                            // BatchSize of zero throws `DivideByZeroException`.
                            var issueQty = (bomLine.Quantity / bomLine.BaseBom.BatchSize) * OutIssueQty;
                            var plannedIssueQty = isg.Sum(iss => iss.IssueQty);
                            // The state is computed from the unrounded expected quantity, before
                            // the "szt" rounding below is applied.
                            var issueState = GetIssueState(bomLine, issueQty, plannedIssueQty);

                            // For piece units the expected quantity is rounded up, so 1.5 becomes
                            // 2.
                            return new CloseLineData(bomLine, item.Um == "szt" ? Math.Ceiling(issueQty) : issueQty, plannedIssueQty,
                                isg.Sum(iss => iss.ScrapQty),  issue.Um, issueState);
                        }).ToList());
            }
        }

        public override string StepInfo
        {
            get
            {
                if (CurrentStep == LastStepNo)
                    return "Zapisz";

                return base.StepInfo;
            }
        }

        public int CurrentLineId { get; set; }

        public decimal RealIssueQty { get; set; }

        public decimal RealScrapIssueQty { get; set; }

        public CloseLineData CurrentLine
        {
            // The first lookup is cached in `_currentLine`, so a later change of `CurrentLineId`
            // does not change what this property returns.
            get { return _currentLine ?? (_currentLine = Lines.FirstOrDefault(l => l.ObjectId == CurrentLineId)); }
        }

        public bool IsEditStep { get { return CurrentStep == EditStepNo; } }

        protected internal override Result Valid()
        {
            var result = new Result();

            // On the last step only the presence of lines is checked; every other step defers to
            // the base validation.
            if (CurrentStep == LastStepNo)
            {
                if (!Lines.Any())
                {
                    result.AddError("Brak zarejestrowanych rozliczeń.");
                }
            }
            else
            {
                result = base.Valid();
            }

            return result;
        }

        /// <summary>
        /// Advances one step while valid, but never past `LastStepNo`, so `EditStepNo` is never
        /// reached through this method.
        /// </summary>
        public override void MoveNext()
        {
            IsValid = Valid().Succeed;
            if (CurrentStep != LastStepNo && IsValid)
            {
                CurrentStep++;
            }
        }

        public virtual Result Save()
        {
           var result = new Result();
            var workOrder = WorkOrder;

            // Each feature is saved on its own call. Only the result of the final work order save
            // is appended to the returned result.
            workOrder.WorkOrderCustomState = WorkOrderCustomState.Get(InStoreCustomStateName);
            workOrder.Features[WoStopFDef].SetValue(Factory.DbNow).Save();
            workOrder.Features[IsClosedFDef].SetValue(true).Save();
            
            result.Append(workOrder.Save());
            return result;
        }

        /// <summary>
        /// Returns "cleared" when the issued quantity lies within the item's percentage tolerance
        /// of the expected quantity. For example, tolerance 5 and expected 20 allow a gap of 1, so
        /// 20.8 is cleared and 21.5 is partCleared. A missing tolerance counts as zero, which
        /// requires an exact match.
        /// </summary>
        protected virtual string GetIssueState(BOMLine bomLine, decimal toIssueQty, decimal issueQty,
            List<BomLineLot> stocks = null)
        {
            var tolerance = bomLine.Item.Features[BomLineIssue.ItemToleranceFDef].Value as decimal? ?? decimal.Zero;
            var dif = tolerance * 0.01M * toIssueQty;

            return (Math.Abs(issueQty - toIssueQty) <= dif) ? "cleared" : "partCleared";
        }

        /// <summary>
        /// Changes the line objects held in the `Lines` cache, so the values stay visible through
        /// `Lines`. Nothing happens when no line matches `CurrentLineId`.
        /// </summary>
        public void SetIssueQuantity(decimal realIssueQty, decimal realScrapIssueQty)
        {
            var l = Lines.FirstOrDefault(line => line.ObjectId == CurrentLineId);
            if (l != null)
            {
                l.RealIssueQty = realIssueQty;
                l.RealScrapIssueQty = realScrapIssueQty;
            }
        }

        /// <summary>
        /// Delegates to `HMDocument`, issuing from the `PwtStore` store with the `IssueDiffDocDef`
        /// document definition.
        /// </summary>
        protected static Result CreateScrapDocument(WorkOrderIssue[] issues, WorkOrder workOrder)
        {
            return HMDocument.CreateIssueOutputDocument(issues, workOrder, PwtStore, IssueDiffDocDef, "");
        }
    }
}
