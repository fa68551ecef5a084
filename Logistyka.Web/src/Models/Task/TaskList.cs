/*
 * Holds the filter state of a production task list and builds its rows. Work center, machine and
 * date filter are stored per user host address through UserData; each is read once per instance
 * and written back on every set. Lines runs one schedule query built from those filters, the
 * visible work-order states, the prefix fields and the row limit. It then drops schedules that
 * fail the visibility check in memory, and Line.Create sorts the rest by the configured columns.
 * Columns and detail fields come from TaskSettings and are cached statically.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using Newtonsoft.Json;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;
using Worm.Authentication;
using Worm.Ui.Core;
using Logistyka.Web.ViewModel;
using WorkOrder = Lorvirix.Manufacture.Business.WorkOrder;

namespace Logistyka.Web.Models.Task
{
    public class TaskList
    {
        private int? _workCenterId;
        private int? _machineId;
        private DateFilter? _dateFilter;
        private WorkCenter _workCenter;
        private Machine _machine;
        private Schedule _schedule;
        private IEnumerable<Line> _lines;

        public Result LoadResult { get; set; } = new Result();

        public TaskList()
        {
        }

        /// <summary>
        /// Only non-null arguments are assigned, and assigning also persists the value; a null
        /// leaves whatever is stored to be read later.
        /// </summary>
        public TaskList(int? workCenterId, int? machineId)
        {
            if (machineId != null)
                MachineId = machineId.Value;
            if (workCenterId != null)
                WorkCenterId = workCenterId.Value;
        }
        public string ReturnUrl { get; set; }
        public string ChoosedUrl { get; set; }
        
        private UiExpressionEvaluator _isVisibleEvaluator;

        /// <summary>
        /// Built once per TaskList from the property descriptors of the first object's type; later
        /// calls reuse it for any object.
        /// </summary>
        private UiExpressionEvaluator GetIsVisibleEvaluator(IDbObject iDbObject)
        {
            return _isVisibleEvaluator ??
                   (_isVisibleEvaluator =
                       new UiExpressionEvaluator(TypeDescriptor.GetProperties(iDbObject.GetType()),
                           TaskSettings.Instance.LineVisibleExp));
        }

        internal static IEnumerable<ViewModel.Action> Actions => TaskSettings.Instance.Actions;
        /// <summary>
        /// Static caches, built on first access and shared by every instance, so settings changed
        /// afterwards are not picked up.
        /// </summary>
        private static Column<Line>[] _columns;
        private static FieldBase<Line>[] _detailFields;

        public static Column<Line>[] Columns
        {
            get
            {
                if (_columns == null)
                {
                    var rows = TaskSettings.Instance.Rows;
                    // Row is the index of the settings row the column came from; with no
                    // configured rows, the default columns are used.
                    _columns = rows.Any()
                        ? rows.SelectMany(r => r.Columns.Select(c => new Column<Line>(c) {Row = TaskSettings.Instance.Rows.IndexOf(r)})).ToArray()
                        : DefaultColumns;
                }

                return _columns;
            }
        }

        public static FieldBase<Line>[] DetailFields
        {
            get
            {
                if (_detailFields == null)
                {
                    var tableDetailFields = TaskSettings.Instance.DetailFields;
                    // Without configured detail fields, the list columns double as detail fields.
                    _detailFields = tableDetailFields.Any()
                        ? tableDetailFields.Select(dt => new Field<Line>(dt)).Cast<FieldBase<Line>>().ToArray()
                        : Columns.Cast<FieldBase<Line>>().ToArray();
                }

                return _detailFields;
            }
        }

        public int WorkCenterId
        {
            // A missing stored value becomes 0 and is then cached, so the store is read only once
            // per instance.
            get => (_workCenterId ??
                   (_workCenterId =
                       UserData.GetValue<int?>(Settings.UserHostAddress, "TaskWorkCenter", null).GetValueOrDefault())).GetValueOrDefault();
            set
            {
                _workCenterId = value;
                UserData.SetValue(Settings.UserHostAddress, "TaskWorkCenter", value);
            }
        }

        public int MachineId
        {
            get => (_machineId ??
                   (_machineId = UserData.GetValue<int?>(Settings.UserHostAddress, "TaskMachine", null)
                   .GetValueOrDefault())).GetValueOrDefault();
            set
            {
                _machineId = value;
                UserData.SetValue(Settings.UserHostAddress, "TaskMachine", value);
            }
        }

        public int? WorkOrderId { get; set; }


        public DateFilter DateFilter
        {
            // Falls back to the enum's default value when nothing is stored.
            get => (_dateFilter ??
                   (_dateFilter = UserData.GetValue<DateFilter?>(Settings.UserHostAddress, "TaskDate", null)
                   .GetValueOrDefault())).GetValueOrDefault();
            set
            {
                _dateFilter = value;
                UserData.SetValue(Settings.UserHostAddress, "TaskDate", value);
            }
        }

        public int ScheduleId { get; set; }
        public int? ScanedScheduleId { get; set; }

        /// <summary>
        /// These three lookups are cached after the first load, so changing the id afterwards does
        /// not reload the object.
        /// </summary>
        public WorkCenter WorkCenter => _workCenter ?? (_workCenter = DbObject<WorkCenter>.Get(WorkCenterId));

        public Machine Machine => _machine ?? (_machine = DbObject<Machine>.Get(MachineId));

        public Schedule Schedule => _schedule ?? (_schedule = DbObject<Schedule>.Get(ScheduleId));

        public IEnumerable<Line> Lines
        {
            get
            {
                // GetSchedules runs only on the first read; later reads reuse the sorted list.
                if (_lines == null)
                {
                    var routingLines = GetSchedules().ToArray();
                    _lines = Line.Create(routingLines);
                }

                return _lines;
            }
        }

        public IEnumerable<WorkCenter> WorkCenters
        {
            get
            {
                // When multiple work centers are not allowed, all active work centers are listed;
                // otherwise only the device's configured ones.
                if (!Settings.Instance.AllowMultipleWorkCenter)
                    return DbObject<WorkCenter>
                        .Where(wc => wc.State == WorkCenterStates.Active)
                        .Load();
                return DeviceConfig.Current.WorkCenters;
            }
        }

        public IEnumerable<Machine> Machnines
        {
            get
            {
                var machines = DbObject<Machine>.Where(m => m.State == Lorvirix.Manufacture.Business.MachineState.Active);
                if (WorkCenterId != DbObject.ZeroId)
                    machines = machines.Where(m => m.WorkCenterId == WorkCenterId);
                return machines.Load();
            }
        }

        private static Column<Line>[] DefaultColumns
        {
            get
            {
                return new[]
                {
                    new Column<Line>(m => m.WorkOrder.Shortcut, "ZP"),
                    new Column<Line>(m => m.Product.Shortcut, "Produkt"),
                    new Column<Line>(m => m.RoutingLine.Shortcut, "Process"),
                    new Column<Line>(m => m.Plan.ToString("N2"), "Plan"),
                    new Column<Line>(m => m.ToDo.ToString("N2"), "Pozostało")
                };
            }
        }

        private List<PrefixField> prefixFields;

        public List<PrefixField> PrefixFields
        {
            get
            {
                var results = prefixFields ??
                              (prefixFields = new List<PrefixField>(TaskSettings.Instance.PrefixFields));
                return results;
            }
            set => prefixFields = value;
        }

        private IEnumerable<Schedule> GetSchedules()
        {
            // A scanned schedule id overrides all other filters and returns that schedule and its
            // direct children, with no visibility check.
            if (ScanedScheduleId != null)
            {
                int id = (int) ScanedScheduleId;
                return DbObject<Schedule>.Where(s => s.Id == id || s.ParentId == id).Load();
            }

            IDbObjectCommand<Schedule> query = WorkCenterId == DbObject.ZeroId ? DbObject<Schedule>.All() : DbObject<Schedule>.Where(s => s.WorkCenterId == WorkCenterId);

            if (MachineId != DbObject.ZeroId)
                query = query.Where(s => s.MachineId == MachineId);
            var today = Factory.DbNow.Date;
            // Holds the start of the next day, so Today keeps StartDate in [today 00:00, next day
            // 00:00).
            var yesturday = today.AddDays(1);
            switch (DateFilter)
            {
                case DateFilter.Today:
                    query = query.Where(s => s.StartDate >= today && s.StartDate < yesturday);
                    break;
                case DateFilter.Overdue:
                    // Overdue means a start before today; any other filter value adds no date
                    // condition.
                    query = query.Where(s => s.StartDate < today);
                    break;
            }

            var states = TaskSettings.Instance.VisibleWorkOrderStates;
            if (states.Any())
            {
                // The state conditions are grouped in parentheses and joined by OR; e.g. states X
                // and Y add "AND (state = X OR state = Y)" to the earlier conditions.
                query = query.And().LParen();
                foreach (var state in states)
                {
                    query.Where(line => line.WorkOrder.WorkOrderState == state);
                    if (state != states.Last()) query.Or();
                }
                query.RParen();
            }

            if (WorkOrderId != null)
                query = query.Where(s => s.WorkOrderId == WorkOrderId.Value);

            // Each prefix field with a value adds a condition on the schedule field resolved by
            // the binding's CLR name.
            foreach (var field in PrefixFields.Where(pr => pr.HasValue))
                query.Where(DbObject<Schedule>.Adapter.GetFieldDefByClrName(field.Binding), field.Value);

            //sort
            query = query.OrderBy(s => s.StartDate);

            // The limit applies after ordering by start date, so the earliest schedules are kept;
            // the visibility check runs later in memory, so fewer than MaxRows may remain.
            if (Settings.Instance.MaxRows > 0)
                query = query.Top(Settings.Instance.MaxRows);

            return query.AsEnumerable().Where(IsLineVisible);
        }

        private bool IsLineVisible(Schedule schedule)
        {
            // Without an expression, a schedule shows only while labor is below plan; e.g. plan 10
            // with labor 10 is hidden.
            if (string.IsNullOrEmpty(TaskSettings.Instance.LineVisibleExp))
            {
                return schedule.LaborQty < schedule.PlanQty;
            }

            try
            {
                return GetIsVisibleEvaluator(schedule).Fit(schedule);
            }
            catch (Exception ex)
            {
                LoadResult.AddError("Błąd w wyrażeniu visibleExp listy procesów Ex:" + ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Loads Schedule through ScheduleId and clears the per-host data stored under
        /// "BomLine(id)" for each child of its routing line.
        /// </summary>
        public void ClearLots()
        {
            foreach (var line in Schedule.RoutingLine.Children)
                UserData.ClearData($"BomLine({line.Id})", Settings.UserHostAddress);
        }
    }
}
