/*
 * Stores one line of a program issue, linking the issue to a schedule, its routing line and a
 * work-order labor by id. Each related object is read lazily from its id and cached. Setting one
 * stores its id, and setting the labor also copies its labor and scrap quantities.
 */
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;
using Worm.Authentication;

namespace Logistyka.Web.Models
{
    public class ProgramIssueLine: AuthorizedObject<ProgramIssueLine>
    {
        private WorkOrderLabor _workOrderLabor;
        private RoutingLine _routingLine;
        private Schedule _schedule;

        public ProgramIssueLine()
        {
        }

        /// <summary>
        /// The routing line is taken from the schedule rather than passed separately.
        /// </summary>
        public ProgramIssueLine(Schedule schedule, WorkOrderLabor labor)
        {
            Schedule = schedule;
            RoutingLine = schedule.RoutingLine;
            WorkOrderLabor = labor;
        }


        /// <summary>
        /// IssueId, RoutingLineId and ScheduleId together form the key. IssueId is filled in when
        /// the parent issue saves its lines.
        /// </summary>
        [DbField(FieldFlags.KeyField)]
        public int IssueId { get; set; }

        [DbField(FieldFlags.KeyField)]
        public int RoutingLineId { get; set; }

        [DbField(FieldFlags.KeyField)]
        public int ScheduleId { get; set; }

        [DbField]
        public int Quantity { get; set; }

        [DbField]
        public int Scrap { get; set; }

        [DbField]
        public int WorkOrderLaborId { get; set; }

        public WorkOrderLabor WorkOrderLabor 
        { 
            get => _workOrderLabor ?? (_workOrderLabor = DbObject<WorkOrderLabor>.Get(WorkOrderLaborId));
            set
            {
                _workOrderLabor = value;
                // A null labor stores ZeroId and leaves Quantity and Scrap as they were.
                WorkOrderLaborId = _workOrderLabor == null ? ZeroId : _workOrderLabor.Id;
                if (_workOrderLabor != null)
                {
                    // The cast drops the fraction, so a labor quantity of 2.7 is stored as 2.
                    Quantity = (int) _workOrderLabor.LaborQty; ;
                    Scrap = (int) _workOrderLabor.ScrapQty;
                }
            } 
        }
        
        public RoutingLine RoutingLine
        {
            get => _routingLine ?? (_routingLine = DbObject<RoutingLine>.Get(RoutingLineId));
            set
            {
                _routingLine = value;
                // Null stores ZeroId.
                RoutingLineId = _routingLine?.Id ?? ZeroId;
            }
        }

        public Schedule Schedule
        {
            get => _schedule ?? (_schedule = DbObject<Schedule>.Get(ScheduleId));
            set
            {
                _schedule = value;
                ScheduleId = _schedule?.Id ?? ZeroId;
            }
        }
    }
}
