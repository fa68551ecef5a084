/*
 * Labor registered on an operation of a work order: the quantity made and scrapped on a machine
 * within a schedule, and the employees who did it.
 */
using System;
using System.Linq;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    // saved even when unchanged: employees who join it later are saved with it
    [DbTable("WorkOrderLabor", TableFlags.SaveUnchanged)]
    public class WorkOrderLabor : ManufactureObject<WorkOrderLabor>
    {
        private WorkOrder _workOrder;
        private WorkOrderLine _workOrderLine;
        private RoutingLine _routingLine;
        private Schedule _schedule;
        private Machine _machine;
        /// <summary>
        /// Employee labors, saved after the labor in OnAfterSave; a new labor starts with an empty
        /// set.
        /// </summary>
        private DbSet<EmployeeLabor> _employeeLabors;

        [DbField(FieldFlags.Indexed)]
        public int WorkOrderId { get; set; }

        [DbField]
        public int WorkOrderLineId { get; set; }

        [DbField]
        public int RoutingLineId { get; set; }

        /// <summary>
        /// The only nullable reference id: the Schedule setter stores null, not ZeroId, when
        /// cleared.
        /// </summary>
        [DbField(FieldFlags.Indexed | FieldFlags.Nullable)]
        public int? ScheduleId { get; set; }

        [DbField]
        public int MachineId { get; set; }

        [DbField]
        public DateTime StartDate { get; set; }

        [DbField(FieldFlags.Nullable)]
        public DateTime? FinishDate { get; set; }

        [DbField]
        public TimeSpan LaborTime { get; set; }

        [DbField(18, 4)]
        public decimal LaborQty { get; set; }

        [DbField(18, 4)]
        public decimal ScrapQty { get; set; }

        [DbField(20)]
        public string Um { get; set; }

        public WorkOrder WorkOrder
        {
            get => _workOrder ?? (_workOrder = DbObject<WorkOrder>.Get(WorkOrderId));
            set { WorkOrderId = value?.Id ?? ZeroId; _workOrder = value; }
        }

        public WorkOrderLine WorkOrderLine
        {
            get => _workOrderLine ?? (_workOrderLine = DbObject<WorkOrderLine>.Get(WorkOrderLineId));
            set
            {
                // Setting a line also copies its WorkOrderId; clearing it to null zeroes only the
                // line id and leaves WorkOrderId as it was.
                WorkOrderLineId = value?.Id ?? ZeroId;
                _workOrderLine = value;
                if (value != null)
                    WorkOrderId = value.WorkOrderId;
            }
        }

        /// <summary>
        /// Setting the routing line puts the labor into its work order line.
        /// </summary>
        public RoutingLine RoutingLine
        {
            get => _routingLine ?? (_routingLine = DbObject<RoutingLine>.Get(RoutingLineId));
            set
            {
                // Cached _workOrderLine and _workOrder are not reset here, so after changing the
                // routing line their getters keep returning the old objects until Clear.
                RoutingLineId = value?.Id ?? ZeroId;
                _routingLine = value;
                // A null routing line clears only RoutingLineId; the work order ids and Um stay.
                if (value == null)
                    return;
                // A routing line without a work order line gives ZeroId. Um is copied only when
                // empty, so a Um already set, say "kg", is kept.
                WorkOrderLineId = value.WorkOrderLineId ?? ZeroId;
                WorkOrderId = value.WorkOrderId;
                if (string.IsNullOrEmpty(Um))
                    Um = value.Um;
            }
        }

        public Schedule Schedule
        {
            get => _schedule ?? (_schedule = DbObject<Schedule>.Get(ScheduleId));
            set { ScheduleId = value?.Id; _schedule = value; }
        }

        public Machine Machine
        {
            get => _machine ?? (_machine = DbObject<Machine>.Get(MachineId));
            set { MachineId = value?.Id ?? ZeroId; _machine = value; }
        }

        /// <summary>
        /// A new labor has no Id to query by, so it gets an empty set that can be filled before the
        /// first save.
        /// </summary>
        public DbSet<EmployeeLabor> EmployeeLabors => _employeeLabors ?? (_employeeLabors = IsNew
            ? new DbSet<EmployeeLabor>()
            : DbObject<EmployeeLabor>.Where(l => l.WorkOrderLaborId == Id).Load());

        public override void Clear()
        {
            base.Clear();
            _workOrder = null;
            _workOrderLine = null;
            _routingLine = null;
            _schedule = null;
            _machine = null;
            _employeeLabors = null;
        }

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            // Only new labors are checked, and loading WorkOrder reads the order from the
            // database. Example: if the settings list a blocked entry whose State is Closed and
            // the order is Closed, the new labor fails to save; an existing labor on that order
            // still saves.
            var blocked = ManufactureModule.Settings.WorkOrderLaborBlockedWorkOrderStates;
            if (IsNew && WorkOrder != null && blocked.Any(b => b.State == WorkOrder.WorkOrderState))
                result.AddError($"Nie można rejestrować pracy na zleceniu {WorkOrder.Shortcut} w stanie {WorkOrder.WorkOrderState}.");
        }

        protected override void OnAfterSave(Result result)
        {
            base.OnAfterSave(result);
            // Null means the employee labors were never read, so there is nothing to save.
            if (_employeeLabors == null)
                return;
            foreach (var labor in _employeeLabors)
            {
                labor.WorkOrderLaborId = Id;
                // An employee labor without its own routing line takes the labor's; each is
                // stamped with the labor's Id, known only after this save.
                if (labor.RoutingLineId == ZeroId)
                    labor.RoutingLineId = RoutingLineId;
                result.Append(labor.Save());
            }
        }
    }
}
