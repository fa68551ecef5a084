/*
 * Praca pracownika on an operation of a work order: his part of a work order labor.
 */
using System;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("EmployeeLabor")]
    public class EmployeeLabor : LaborBase<EmployeeLabor>
    {
        /// <summary>
        /// Cached objects, each loaded on the first read from its id and dropped by Clear so that
        /// the next read loads it again.
        /// </summary>
        private WorkOrderLabor _workOrderLabor;
        private RoutingLine _routingLine;

        [DbField(FieldFlags.Indexed)]
        public int WorkOrderLaborId { get; set; }

        [DbField]
        public int RoutingLineId { get; set; }

        [DbField(FieldFlags.Nullable)]
        public DateTime? ShiftDate { get; set; }

        /// <summary>
        /// Setting the labor also sets its id, zero for null, so the saved id and the cached object
        /// stay in step.
        /// </summary>
        public WorkOrderLabor WorkOrderLabor
        {
            get => _workOrderLabor ?? (_workOrderLabor = DbObject<WorkOrderLabor>.Get(WorkOrderLaborId));
            set { WorkOrderLaborId = value?.Id ?? ZeroId; _workOrderLabor = value; }
        }

        public RoutingLine RoutingLine
        {
            get => _routingLine ?? (_routingLine = DbObject<RoutingLine>.Get(RoutingLineId));
            set { RoutingLineId = value?.Id ?? ZeroId; _routingLine = value; }
        }

        /// <summary>
        /// The order is taken from the work order labor first and, when that or its order is
        /// missing, from the routing line; null when neither has one.
        /// </summary>
        public string WorkOrderShortcut => WorkOrderLabor?.WorkOrder?.Shortcut ?? RoutingLine?.WorkOrder?.Shortcut;

        public override void Clear()
        {
            base.Clear();
            _workOrderLabor = null;
            _routingLine = null;
        }
    }
}
