/*
 * BomLines wraps each input line of the process with its component, with no scaling to a quantity,
 * and Fifo or the user's entries set each lot's Allocate. Save turns every allocated lot into its
 * own saved work order issue from the production store. It then books all of those issues on a
 * single output document and clears the lines' lot entries only after that document succeeds.
 */
using System.Collections.Generic;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;

namespace Logistyka.Web.Models.WorkInProgress
{
    /// <summary>
    /// Settles the use of materials of a schedule's process: the allocated lots of the production
    /// store become input issues of the work order, booked on an output document from that store.
    /// </summary>
    public class Usage : Lorvirix.Manufacture.Location.WorkInProgress.Models.WorkInProgress, IAllocate
    {
        private List<UsageBomLine> _bomLines;

        public Usage() { }

        public Usage(Schedule schedule)
        {
            ScheduleId = schedule.Id;
        }

        public Usage(int scheduleId, int bomLineId, decimal planQty)
        {
            ScheduleId = scheduleId;
            BomLineId = bomLineId;
        }

        public int BomLineId { get; set; }

        public bool IsClosed { get { return WorkOrder.WorkOrderState == WorkOrderState.Closed; } }

        public List<UsageBomLine> BomLines
        {
            get
            {
                return _bomLines ?? (_bomLines = RoutingLine.Children.Where(bl => bl.Input)
                           .Select(bl => new UsageBomLine(Component.GetOrCreate(bl.ItemId), bl))
                           .ToList());
            }
        }

        public IBomLine CurrentLine
        {
            get { return BomLines.FirstOrDefault(bl => bl.Id == BomLineId); }
        }

        public void Fifo()
        {
            CurrentLine.AllocateFifo();
        }

        public Result Save()
        {
            var result = new Result();
            var wipStore = ManufactureModule.Settings.DefaultWorkInputStore;
            var lines = BomLines.Where(bl => bl.Qty > 0).ToList();
            if (!lines.Any())
                return result.AddError("Nie wskazano dostaw do rozliczenia.");

            // the quantities are read before the lots are used up and their allocations cleared
            var info = "Rozliczono zużycie: " + string.Join(", ", lines.Select(l => $"{l.Component.Shortcut} {l.Qty} {l.Component.Um}"));
            var issues = new List<WorkOrderIssue>();
            foreach (var line in lines)
            {
                foreach (var lot in line.Lots.Where(l => l.Allocate > 0))
                {
                    // Makes one issue per allocated lot, with the allocation as its quantity and
                    // the lot shortcut as its lot. For example, a line with lots allocated 3 and 2
                    // gives two issues.
                    var issue = WorkOrder.CreateIssue(line._bomLine, lot.Allocate, 0m, null, lot.Shortcut);
                    issue.StoreId = wipStore.Id;
                    issue.LotIssues.Add(new LotIssue { LotGroupShortcut = lot.Shortcut, Quantity = lot.Allocate, Item = issue.Item });
                    // Each issue is saved on its own. A failure stops the loop, the issues saved
                    // so far are not undone, and no document is made for them.
                    result.Append(issue.Save());
                    if (result.Fail)
                        return result;
                    issues.Add(issue);
                }
            }

            // All issues, across all lines, go on one document from the production store.
            result.Append(HMDocument.CreateIssueOutputDocument(issues, WorkOrder, wipStore));
            if (result.Fail)
                return result;

            result.AddInfo(info);
            // Reached only when the document succeeds, so a failed save leaves the lot entries in
            // place.
            foreach (var line in lines)
                UserData.ClearData(string.Format(LotEx.KeyPrefix, line.Id), Settings.UserHostAddress);
            return result;
        }
    }
}
