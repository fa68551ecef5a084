/*
 * Wraps one production schedule as a task-list row and exposes its work order, routing line,
 * product and remaining quantity. Create builds the rows and sorts them by each sorted column of
 * TaskList.Columns, in column order.
 */
using System.Collections.Generic;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;
using Worm.Ui.Core;
using Logistyka.Web.ViewModel;

namespace Logistyka.Web.Models.Task
{
    public class Line
    {
        internal Line(Schedule schedule)
        {
            Schedule = schedule;
        }

        public int ScheduleId => Schedule.Id;

        /// <summary>
        /// Plan minus labor, e.g. plan 10 and labor 4 gives 6; it goes negative when labor exceeds
        /// plan.
        /// </summary>
        public decimal ToDo => Schedule.PlanQty - Schedule.LaborQty;

        public decimal Plan => Schedule.PlanQty;

        public Schedule Schedule { get;  }
        public WorkOrder WorkOrder => Schedule.WorkOrder;
        public RoutingLine RoutingLine => Schedule.RoutingLine;
        public WorkOrderLine WorkOrderLine => Schedule.WorkOrderLine;
        public Item Product => Schedule.WorkOrderLine.Item;

        internal static IEnumerable<Line> Create(IEnumerable<Schedule> schedules)
        {
            IOrderedEnumerable<Line> result =
                schedules.Select(routingLine => new Line(routingLine)).OrderBy(l => true);

            foreach (var sortColumn in TaskList.Columns.Where(c => c.Sort != UiSortOrder.None))
                switch (sortColumn.Sort)
                {
                    case UiSortOrder.Asc:
                        // Each foreach iteration captures its own sortColumn, so every ThenBy
                        // reads its own column's bound member by name when the sort runs.
                        result = result.ThenBy(s => TypeHelper.GetMemberValue(s, sortColumn.Binding));
                        break;
                    case UiSortOrder.Desc:
                        result = result.ThenByDescending(s => TypeHelper.GetMemberValue(s, sortColumn.Binding));
                        break;
                }

            // Materialising here runs the sort once, instead of on every enumeration.
            return result.ToList();
        }
    }
}
