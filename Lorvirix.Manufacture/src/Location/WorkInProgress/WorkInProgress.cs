/*
 * Base of the work-in-progress operations on a schedule (moving materials to production,
 * returning, using, closing, issuing): the schedule and its work order, and the lots of the
 * production store that a BOM line's linked document lots stand for.
 */
using System;
using System.Linq;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;

namespace Lorvirix.Manufacture.Location.WorkInProgress.Models
{
    public abstract class WorkInProgress
    {
        private Schedule _schedule;

        public int ScheduleId { get; set; }

        public Schedule Schedule
        {
            get
            {
                if (_schedule == null || _schedule.Id != ScheduleId)
                    _schedule = DbObject<Schedule>.GetOrCreate(ScheduleId);
                return _schedule;
            }
        }

        public WorkOrder WorkOrder => Schedule.WorkOrder ?? new WorkOrder();

        public WorkOrderLine WorkOrderLine => Schedule.WorkOrderLine ?? new WorkOrderLine();

        public RoutingLine RoutingLine => Schedule.RoutingLine ?? new RoutingLine();

        /// <summary>
        /// The lot of the group (BOM line, article, lot number) in the store; its Available is the
        /// quantity of the group's links still in the store.
        /// </summary>
        public static LotGroup GetLot(IGrouping<Tuple<BOMLine, Article, string>, Link<BOMLine, HMDocumentLot>> group, int storeId)
        {
            var article = group.Key.Item2;
            var lot = LotGroup.Get(group.Key.Item3, article) ?? new LotGroup { Shortcut = group.Key.Item3, ArticleId = article?.Id ?? DbObject.ZeroId };
            var inStore = lot.IsNew ? 0d : lot.GetAvailable(article?.Um, storeId);
            var linked = group.Sum(link => link.Quantity ?? link.Child.Quantity);
            lot.Available = Math.Min(inStore, linked);
            return lot;
        }
    }
}
