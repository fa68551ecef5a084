using System.Collections.Generic;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;

namespace Logistyka.Web.Models.WorkInProgress
{
    /// <summary>
    /// Closes the work order of a schedule's process: what is left of its linked lots in the production store is
    /// used up (input issues on an output document with OutputDescription) and the work order is
    /// closed.
    /// </summary>
    public class Close : Lorvirix.Manufacture.Location.WorkInProgress.Models.WorkInProgress
    {
        private List<LotEx> _linkedLots;

        public Close() { }

        public Close(Schedule schedule)
        {
            ScheduleId = schedule.Id;
        }

        public string OutputDescription { get; set; }

        /// <summary>
        /// Anchors the read-only table of the linked lots; its value is never used.
        /// </summary>
        public int FakeIdField { get; set; }

        public bool IsClosed { get { return WorkOrder.WorkOrderState == WorkOrderState.Closed; } }

        private IEnumerable<BOMLine> InputLines
        {
            get { return RoutingLine.Children.Where(bl => bl.Input); }
        }

        public List<LotEx> LinkedLots
        {
            get { return _linkedLots ?? (_linkedLots = Return.GetLinkedLots(InputLines)); }
        }

        /// <summary>
        /// True when every input line has been issued, with the lots this close uses, up to its
        /// quantity.
        /// </summary>
        public bool IsCompleted
        {
            get { return InputLines.All(bl => IssuedQty(bl) >= bl.Qty); }
        }

        /// <summary>
        /// Input lines that, with the lots this close uses, get more than the routing allows.
        /// </summary>
        public IEnumerable<BOMLine> ExcessLines
        {
            get { return InputLines.Where(bl => IssuedQty(bl) > bl.Qty).ToList(); }
        }

        private decimal IssuedQty(BOMLine bomLine)
        {
            return bomLine.IssueQty + LinkedLots.Where(l => l.BomLineId == bomLine.Id).Sum(l => (decimal)l.Available);
        }

        public Result Save()
        {
            var result = new Result();
            var wipStore = ManufactureModule.Settings.DefaultWorkInputStore;
            var issues = new List<WorkOrderIssue>();
            foreach (var lot in LinkedLots)
            {
                var issue = WorkOrder.CreateIssue(lot.BomLine, (decimal)lot.Available, 0m, null, lot.Shortcut);
                issue.StoreId = wipStore.Id;
                issue.Description = OutputDescription;
                result.Append(issue.Save());
                if (result.Fail)
                    return result;
                issues.Add(issue);
            }

            if (issues.Any())
            {
                result.Append(HMDocument.CreateIssueOutputDocument(issues, WorkOrder, wipStore, null, OutputDescription));
                if (result.Fail)
                    return result;
            }

            result.Append(WorkOrder.CloseWorkOrder());
            if (result.Fail)
                return result;
            return result.AddInfo($"Zamknięto zlecenie {WorkOrder.Shortcut}" + (issues.Any() ? $", rozliczono dostaw: {issues.Count}" : ""));
        }
    }
}
