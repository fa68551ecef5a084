/*
 * Harmonogram: an operation of a work order line planned on a work center or machine from a start
 * date, with its planned quantity; copies of a schedule keep their parent.
 */
using System;
using System.Linq;
using Worm;

namespace Lorvirix.Manufacture.Business.Schedules
{
    [DbTable("Schedule")]
    public class Schedule : ManufactureObject<Schedule>
    {
        private WorkOrder _workOrder;
        private WorkOrderLine _workOrderLine;
        private RoutingLine _routingLine;
        private Machine _machine;
        private Schedule _parent;
        private decimal? _laborQty;

        [DbField(FieldFlags.Indexed)]
        public int WorkOrderId { get; set; }

        [DbField("WorkOrderItemId")]
        public int WorkOrderLineId { get; set; }

        [DbField("RoutingProcessId")]
        public int RoutingLineId { get; set; }

        [DbField]
        public int WorkCenterId { get; set; }

        [DbField]
        public int MachineId { get; set; }

        [DbField]
        public int ParentId { get; set; }

        [DbField]
        public DateTime StartDate { get; set; }

        [DbField(18, 4)]
        public decimal PlanQty { get; set; }

        [DbField(255)]
        public string Description { get; set; }

        /// <summary>
        /// An active schedule is the one that work is registered on.
        /// </summary>
        [DbField]
        public bool IsActive { get; set; }

        public WorkOrder WorkOrder
        {
            get => _workOrder ?? (_workOrder = DbObject<WorkOrder>.Get(WorkOrderId));
            set { WorkOrderId = value?.Id ?? ZeroId; _workOrder = value; }
        }

        public WorkOrderLine WorkOrderLine
        {
            get => _workOrderLine ?? (_workOrderLine = DbObject<WorkOrderLine>.Get(WorkOrderLineId));
            set { WorkOrderLineId = value?.Id ?? ZeroId; _workOrderLine = value; }
        }

        public RoutingLine RoutingLine
        {
            get => _routingLine ?? (_routingLine = DbObject<RoutingLine>.Get(RoutingLineId));
            set { RoutingLineId = value?.Id ?? ZeroId; _routingLine = value; }
        }

        public Machine Machine
        {
            get => _machine ?? (_machine = DbObject<Machine>.Get(MachineId));
            set
            {
                MachineId = value?.Id ?? ZeroId;
                _machine = value;
                if (value != null)
                    WorkCenterId = value.WorkCenterId;
            }
        }

        public Schedule Parent
        {
            get => _parent ?? (_parent = DbObject<Schedule>.Get(ParentId));
            set { ParentId = value?.Id ?? ZeroId; _parent = value; }
        }

        /// <summary>
        /// Quantity made so far: the sum of the work order labors registered on the schedule.
        /// </summary>
        public decimal LaborQty
        {
            get => _laborQty ?? (_laborQty = IsNew ? 0 : DbObject<WorkOrderLabor>.Where(l => l.ScheduleId == Id).Load().Sum(l => l.LaborQty)).Value;
            set => _laborQty = value;
        }

        /// <summary>
        /// Makes the schedule the active one of its operation on its machine (or work center);
        /// the others become inactive when it is saved. A schedule without a start starts now.
        /// </summary>
        public void SetActive()
        {
            IsActive = true;
            if (StartDate == default(DateTime))
                StartDate = Factory.DbNow;
        }

        public override void Clear()
        {
            base.Clear();
            _workOrder = null;
            _workOrderLine = null;
            _routingLine = null;
            _machine = null;
            _parent = null;
            _laborQty = null;
        }

        protected override void OnAfterSave(Result result)
        {
            base.OnAfterSave(result);
            if (!IsActive)
                return;
            var others = DbObject<Schedule>.Where(s => s.RoutingLineId == RoutingLineId && s.MachineId == MachineId
                                                       && s.WorkCenterId == WorkCenterId && s.IsActive && s.Id != Id).Load();
            foreach (var other in others)
            {
                other.IsActive = false;
                result.Append(other.Save());
            }
        }
    }
}
