/*
 * Holds the state of one time-registration form and turns it into labor or time-sheet records.
 * Constructors seed the employee ids and the routing line, process, machine and start date from an
 * existing record, a schedule or explicit arguments, and most properties then reload related
 * objects from those ids on every access. Save picks start, finish or plain registration from the
 * process's time logging mode, runs it through an allocator chosen by whether a work order exists,
 * and then creates material issues. A per-host staff list and a list of employees hidden from it
 * are kept in user data, and while the staff list is non-empty it replaces the explicit employee
 * ids. Save does not call ValidateQty, ValidateTakenQty or FeaturesValid itself.
 */
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Logistyka.Web.Models.TimeSheet;
using Logistyka.Web.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Printing;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using Lorvirix.Priroren;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Lorvirix.Manufacture.Location;
using Worm;
using Worm.Core;
using Worm.Features;
using Worm.Notification;
using Worm.Ui.Core;
using DataType = Lorvirix.Manufacture.Business.DataType;
using Employee = Lorvirix.Manufacture.Business.Employee;
using TypeHelper = Worm.TypeHelper;

namespace Logistyka.Web.Models
{
    public sealed class TimeSheetData : LaborTimeBase
    {
        /// <summary>
        /// Each constant's value is its own name, so StartWorkNow holds the string "StartWorkNow".
        /// </summary>
        internal const string StartWorkNow = nameof(StartWorkNow);
        internal const string WorkSinceStart = nameof(WorkSinceStart);
        internal const string DidnWork = nameof(DidnWork);
        internal const string WorkUntillNow = nameof(WorkUntillNow);
        internal const string WillWorkToEnd = nameof(WillWorkToEnd);

        /// <summary>
        /// Created on the first read of Allocator and reused afterwards, so later changes to
        /// RoutingLineId do not switch between the labor and sheet allocators.
        /// </summary>
        private EmployeeAllocator _allocator;
        private HashSet<int> _staffIds;
        private HashSet<int> _removedStaffIds;
        /// <summary>
        /// Lazily built caches: after the first read, changes to EmployeeFilter, Process or
        /// MachineId are not reflected until a new instance is created or AvaliableEmployees is
        /// assigned.
        /// </summary>
        private List<SelectListItem<Employee>> _avaliableEmployes;
        private List<MachineListItem> _avaliableMachines;
        private Field<TimeSheetData>[] _infoFields;

        #region Property

        [Display(Name = "Przyczyny braków")] public SubList<ScrapReason> Scraps { get; } = new SubList<ScrapReason>();
        [Display(Name = "Przestoje")] public SubList<EventReason> Events { get; } = new SubList<EventReason>();
        public IList<FeaturesAndProcessFeatureDefs> Features { get; set; } = new List<FeaturesAndProcessFeatureDefs>();
        /// <summary>
        /// Explicit employee choice; GetEmployees ignores it whenever the per-host staff list has
        /// any entry.
        /// </summary>
        public HashSet<int> EmployeeIds { get; } = new HashSet<int>();
        public List<EmployeeTime> EmployeesTime { get; } = new List<EmployeeTime>();

        public TimeSheetData()
        {
        }

        /// <summary>
        /// Duplicate ids collapse because the target is a set.
        /// </summary>
        public TimeSheetData(IEnumerable<int> employeeIds)
        {
            foreach (var employeeId in employeeIds)
            {
                EmployeeIds.Add(employeeId);
            }
        }

        /// <summary>
        /// The chained constructor gets no routing line, process or machine, so only an existing
        /// labor or time sheet record can seed it; the schedule's routing line then overwrites any
        /// routing line taken from that record.
        /// </summary>
        public TimeSheetData(IEnumerable<int> employeeIds, int scheduleId, int? laborId) : this(employeeIds, laborId, null, null, null)
        {
            ScheduleId = scheduleId;
            var schedule = DbObject<Schedule>.Get(scheduleId);
            RoutingLineId = schedule.RoutingLineId;
        }

        /// <summary>
        /// The same laborId is looked up both as an employee labor and as an employee time sheet. A
        /// labor with a routing line wins, then a time sheet with a process, then the explicit
        /// routingLine, and otherwise process, which may be null. When the found record's group
        /// holds more than one employee, the passed ids are replaced by every member of that group;
        /// with a single member they are kept.
        /// </summary>
        public TimeSheetData(IEnumerable<int> employeeIds, int? laborId, int? routingLine, int? process, int? machineId) : this(employeeIds)
        {
            var employeeLabor = DbObject<EmployeeLabor>.Get(laborId);
            var employeeTimeSheet = DbObject<EmployeeTimeSheet>.Get(laborId);
            if (employeeLabor?.RoutingLineId != null)
            {
                RoutingLineId = employeeLabor.RoutingLineId;
                StartDate = employeeLabor.StartDate;
                if (employeeLabor.WorkOrderLabor.EmployeeLabors.Count > 1)
                {
                    EmployeeIds.Clear();
                    foreach (var labor in employeeLabor.WorkOrderLabor.EmployeeLabors)
                    {
                        EmployeeIds.Add(labor.EmployeeId);
                    }
                }
            }
            else if (employeeTimeSheet?.ProcessId != null)
            {
                ProcessId = employeeTimeSheet.ProcessId;
                MachineId = employeeTimeSheet.MachineId;
                StartDate = employeeTimeSheet.StartDate;
                if (employeeTimeSheet.TimeSheet.EmployeeTimeSheets.Count > 1)
                {
                    EmployeeIds.Clear();
                    foreach (var timeSheet in employeeTimeSheet.TimeSheet.EmployeeTimeSheets)
                    {
                        EmployeeIds.Add(timeSheet.EmployeeId);
                    }
                }
            }
            else if (routingLine.HasValue)
            {
                RoutingLineId = routingLine;
            }
            else
            {
                ProcessId = process;
            }
            // This runs after every branch, so a given machineId argument overwrites the machine
            // read from an existing time sheet; a null argument keeps it.
            MachineId = machineId ?? MachineId;
        }

        /// <summary>
        /// Work-order routing lines use the labor allocator and everything else uses the sheet
        /// allocator; the choice is fixed on the first read.
        /// </summary>
        private EmployeeAllocator Allocator
        {
            get
            {
                if (WorkOrder != null)
                    return _allocator ?? (_allocator = new LaborAllocator(this));
                return _allocator ?? (_allocator = new SheetAllocator(this));
            }
        }
        public string ScanedCode { get; set; }
        [Display(Name = "Ilość wykonana")] public decimal GoodQty { get; set; }
        [Display(Name = "Ilość do wykonania")]
        public decimal? ToDoQty => RoutingLine?.GetToDoQty();
        [Display(Name = "Ilość odpadu")] public decimal ScrapQty { get; set; }
        [Display(Name = "Ilość pobrana")] public decimal TakenQty { get; set; }        
        [Display(Name = "Proces marszruty")] public RoutingLine RoutingLine => DbObject<RoutingLine>.Get(RoutingLineId);
        [Display(Name = "Proces technologiczny")] public Process Process => ProcessId.HasValue ? DbObject<Process>.Get(ProcessId) : RoutingLine?.Process;
        public WorkOrder WorkOrder => RoutingLine?.WorkOrder;
        public WorkOrderLine WorkOrderLine => RoutingLine?.WorkOrderLine;
        public WorkCenter WorkCenter => Process?.WorkCenter;
        [UsedImplicitly]
        public SalesOrderLine SalesOrderLine => WorkOrderLine?.SalesOrderLine;
        [UsedImplicitly]
        public Schedule Schedule => DbObject<Schedule>.Get(ScheduleId);
        [Display(Name = "Zamówienie")]
        public string SalesOrder => WorkOrder?.SalesOrderDocument?.Shortcut;
        [Display(Name = "Zlecenie")]
        public string Order => WorkOrder?.Shortcut;
        [Display(Name = "Indeks")]
        public string Item => WorkOrderLine?.Item?.Shortcut;

        /// <summary>
        /// With no machine id and machine choice disabled, the norm with the lowest Priority value
        /// supplies the machine. For example, norms with priorities 2 and 1 yield the machine of
        /// the priority 1 norm. With choice enabled, null means nothing has been picked yet, which
        /// makes IsMachineSet false.
        /// </summary>
        public Machine Machine
        {
            get
            {
                if (!MachineId.HasValue)
                {
                    if (!Settings.Instance.AllowChooseMachine)
                    {
                        return RoutingLine?.Norms.OrderBy(n => n.Priority).FirstOrDefault()?.Machine;
                    }
                    return null;
                }

                return DbObject<Machine>.Get(MachineId);
            }
        }

        [Display(Name = "Maszyna")]
        public string MachineShortcut
        {
            get
            {
                if (Machine != null)
                {
                    // For example, shortcut "M1" and name "Press" give "M1 - (Press)".
                    return Machine.Shortcut + " - (" + Machine.Name + ")";
                }

                return string.Empty;
            }
        }
        [Display(Name = "Pracownicy")]
        public IEnumerable<Employee> Employees => GetEmployees();
        private IEnumerable<Employee> GetEmployees()
        {
            // Ids that do not resolve to an employee are dropped rather than yielding nulls.
            return (HasStaff ? StaffIds : EmployeeIds).Select(DbObject<Employee>.Get).Where(e => e != null);
        }
        [Display(Name = "Pracownik")] public int? CurrentEmployeeId { get; set; }
        public string EmployeeCode { get; set; }
        public int? RoutingLineId { get; set; }
        public int? MachineId { get; set; }
        public int? SelectedMachineId { get; set; }
        public int? ProcessId { get; set; }
        public int? ScheduleId { get; set; }
        public int? CurrentScrapId { get; set; }
        public int? CurrentEventId { get; set; }
        public bool RegisterScrap => Process?.QuanityMethod == QuanityMethodType.DirectRegistration;
        public bool RegisterScrapReason => Process?.QuanityMethod == QuanityMethodType.ScrapReason;
        public bool RegisterTaken => Process?.QuanityMethod == QuanityMethodType.OrderedTaken;
        /// <summary>
        /// Quantities are counted for every quantity method except DontCount, including when no
        /// method-specific flag above is true.
        /// </summary>
        public bool RegisterGood => Process != null && Process.QuanityMethod != QuanityMethodType.DontCount;
        public bool AllowPerEmployeeTime
        {
            get
            {
                // Per-employee times need at least two entries from SetEmployeesTime, a finishable
                // sheet and StartStop or Slots logging; a null process counts as None and fails
                // the check.
                if (EmployeesTime.Count > 1 && CanFinish)
                {
                    return new[] { TimeRegistrationMethod.StartStop, TimeRegistrationMethod.Slots }.Contains(Process?.TimeLogging ?? TimeRegistrationMethod.None);
                }

                return false;
            }
        }

        public bool CanFinish
        {
            get
            {
                // In Auto mode the first submission only starts the work, so finishing becomes
                // possible once a start date exists. Every other mode can finish at once.
                if (Process?.TimeLogging == TimeRegistrationMethod.Auto)
                    return StartDate != null;
                return true;
            }
        }
        public bool IsWorkOrder => Process != null && WorkOrder != null;
        public bool HasSalesOrder => Process != null && WorkOrder != null && !WorkOrder.SalesOrderDocument.IsNew;

        public bool SkipWarning { get; set; }
        public string Um => IsWorkOrder ? WorkOrderLine.Um : "";

        /// <summary>
        /// Maszyna musi być ustawiona tylko jeżeli można ją zmieniać podczas rejestracji
        /// </summary>
        public bool IsMachineSet => (Settings.Instance.AllowChooseMachine && Machine != null) || !Settings.Instance.AllowChooseMachine;

        #region Staff
        /// <summary>
        /// Loaded from user data keyed by the host address under "Staff", the same key SaveStaff
        /// writes, and then cached for the life of this instance.
        /// </summary>
        internal HashSet<int> StaffIds => _staffIds ?? (_staffIds = new HashSet<int>(UserData.GetValue(Settings.UserHostAddress, "Staff", default(string)).ToInts()));
        /// <summary>
        /// Employees hidden from staff are still registered by Save; the stored list is cleared
        /// only after a successful Save.
        /// </summary>
        private HashSet<int> RemovedStaffIds => _removedStaffIds ?? (_removedStaffIds = new HashSet<int>(UserData.GetValue(Settings.UserHostAddress, "RemovedStaff", default(string)).ToInts()));
        public bool HasStaff => StaffIds.Any();
        #endregion

        [AllowHtml]
        public string EmployeeFilter { get; set; }

        [DisplayFormat(DataFormatString = "0 min")]
        public decimal EventsTime => Events.Sum(ev => ev.Quantity ?? 0);
        public DbSet<Event> AvailableEvents
        {
            get
            {
                var workCenterId = Process?.WorkCenter?.Id;
                // Lists events of the process's work center together with those whose work center
                // is the zero id, ordered by shortcut.
                return DbObject<Event>.Where(ev => ev.WorkCenterId == workCenterId || ev.WorkCenterId == DbObject.ZeroId).OrderBy(ev => ev.Shortcut).Load();
            }
        }

        public List<SelectListItem<Employee>> AvaliableEmployees
        {
            get
            {
                if (_avaliableEmployes == null)
                {
                    IEnumerable<Employee> employees = DbObject<Employee>.Where(em => em.State == EmployeeState.Active).OrderBy(e => e.LastName).Load();
                    // The filter has the form "MemberPath=Value". Anything without exactly one '='
                    // is ignored, and so is a member path that does not resolve to a type on
                    // Employee.
                    if (!string.IsNullOrEmpty(EmployeeFilter))
                    {
                        var split = EmployeeFilter.Split('=');
                        if (split.Length == 2)
                        {
                            object expectedValue;
                            // The path is HTML-decoded because AllowHtml lets the raw, possibly
                            // encoded text through binding.
                            var memberPath = WebUtility.HtmlDecode(split[0]);
                            var targetType = typeof(Employee).GetMemeberType(memberPath);
                            if (targetType != null)
                            {
                                expectedValue = TypeHelper.ChangeType(split[1], targetType);
                                // Both sides are converted to the member's type before Equals, so
                                // a textual value such as "5" can match a numeric member holding
                                // 5.
                                employees = employees.Where(em => expectedValue.Equals(TypeHelper.ChangeType(TypeHelper.GetMemberValue(em, memberPath), targetType)));
                            }
                        }
                    }
                    // Employees already in EmployeeIds come preselected.
                    _avaliableEmployes = employees.Select(em => new SelectListItem<Employee>(em) { Text = em.EmployeeName, Selected = EmployeeIds.Contains(em.Id) }).ToList();
                }
                return _avaliableEmployes;
            }
            set => _avaliableEmployes = value;
        }
        public List<MachineListItem> AvaliableMachines => _avaliableMachines ?? (_avaliableMachines = GetAvaliableMachines().ToList());
        public string EnterUrl
        {
            get
            {
                // A blank or whitespace-only cookie value is reported as null.
                var url = CookieHelper.GetValue<string>(nameof(EnterUrl));
                if (!string.IsNullOrWhiteSpace(url))
                    return url;
                return null;
            }
            set => CookieHelper.SetValue(nameof(EnterUrl), value);
        }
        private IEnumerable<MachineListItem> GetAvaliableMachines()
        {
            // Without a process the sequence is empty. Otherwise each flag set in the MachineList
            // setting contributes its own group, so one machine can appear twice, once per source
            // name.
            if (Process == null) yield break;
            foreach (MachineSource machineList in UiHelper.GetFlags(Settings.Instance.MachineList))
            {
                switch (machineList)
                {
                    case MachineSource.Norm:
                        // Norms come from the routing line when there is one, otherwise from the
                        // process.
                        foreach (var machine in CreateMachineItems((RoutingLine?.Norms ?? Process.Norms).Select(n => n.Machine), MachineSource.Norm.GetDescription()))
                        {
                            yield return machine;
                        }
                        break;
                    case MachineSource.WorkCenter:
                        foreach (var machine in CreateMachineItems(Process.WorkCenters.SelectMany(wc => wc.Machines), MachineSource.WorkCenter.GetDescription()))
                        {
                            yield return machine;
                        }
                        break;
                    case MachineSource.None: break;
                    default:
                        // A flag value outside Norm, WorkCenter and None stops the enumeration
                        // with an exception.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        /// <summary>
        /// Must run before AllowPerEmployeeTime, IsPerEmployee or GetEmployeeTime can report
        /// anything useful. It rebuilds one entry per current employee, so entries for employees no
        /// longer present disappear.
        /// </summary>
        public void SetEmployeesTime()
        {
            EmployeesTime.Clear();
            foreach (var employee in GetEmployees())
            {
                EmployeesTime.Add(new EmployeeTime(employee, this));
            }
        }       
        /// <summary>
        /// Requires Process to be set. In Auto mode without a start date it only starts labor and
        /// creates no issue. In Auto mode with a start date it finishes labor and then issues. Any
        /// other mode registers labor and then issues.
        /// </summary>
        public Result Save()
        {
            var result = new Result();
            var start = Process.TimeLogging == TimeRegistrationMethod.Auto;
            var finish = start && CanFinish;
            var startOnly = start && !CanFinish;
            Func<Employee, Result> action;
            Func<Result> issue = CreateIssue;
            if (finish) action = Allocator.FinishLabor;
            else if (startOnly)
            {
                action = Allocator.StartLabor;
                issue = null;
            }
            else action = Allocator.RegisterLabor;
            // Hidden staff are appended so that employees removed from the staff list still get
            // the same start, finish or registration.
            var employees = Employees.Concat(RemovedStaffIds.Select(DbObject<Employee>.Get));
            foreach (var employee in employees)
                result.Append(action(employee));

            Result issueResult = null;
            // Issues are created only for work orders, and only when every labor action succeeded;
            // issue output joins the labor results before the final success check.
            if (IsWorkOrder && issue != null && result.Succeed)
            {
                issueResult = issue();
                result += issueResult;
            }

            // On success the per-employee messages are discarded and replaced by one summary line,
            // and any issue messages are added back after it. On failure every accumulated message
            // is returned and the hidden staff list is kept.
            if (result.Succeed)
            {
                ClearRemovedStaff();
                result.Clear();
                var action2 = startOnly ? "Rozpoczęto rejestrowanie" : finish ? "Zakończono rejestrowanie" : "Poprawnie zapisano rejestrację";
                // Captured once so that the summary lambda does not re-evaluate the per-employee
                // check for each employee.
                var allowPerEmployeeTime = IsPerEmployee;
                result.AddInfo(
                    $"{action2} czyności:{Process.Shortcut} dla pracowników: {string.Join(", ", Employees.Select(em => allowPerEmployeeTime ? $"{em.EmployeeName} czas: {GetEmployeeTime(em.Id)}" : em.EmployeeName))}");
                if (issueResult != null)
                    result += issueResult;
            }
            return result;
        }
        public EmployeeTime GetEmployeeTime(int employeeId)
        {
            return EmployeesTime.FirstOrDefault(et => et.EmployeeId == employeeId);
        }
        /// <summary>
        /// True only when at least one employee's time differs from the shared sheet: in StartStop
        /// the labor time is compared, and in Slots the start and finish dates are compared.
        /// </summary>
        private bool IsPerEmployee => AllowPerEmployeeTime && EmployeesTime.Any(et =>
             {
                 if (Process.TimeLogging == TimeRegistrationMethod.StartStop)
                 {
                     return et.LaborTime != LaborTime;
                 }
                 if (Process.TimeLogging == TimeRegistrationMethod.Slots)
                 {
                     return et.StartDate != StartDate ||
                            et.FinishDate != FinishDate;
                 }

                 return false;
             });

        public Field<TimeSheetData>[] InfoFields
        {
            get
            {
                if (_infoFields == null)
                {
                    // Work orders and plain processes use separate field settings; a null setting
                    // gives an empty array. The choice is cached with the first read.
                    var processFields = WorkOrder != null ? TimeRegisterSettings.Instance.WokrOrderInfoFields : TimeRegisterSettings.Instance.ProcessInfoFields;

                    _infoFields = processFields == null
                        ? new Field<TimeSheetData>[0]
                        : processFields.Select(fl => new Field<TimeSheetData>(fl)).ToArray();
                }
                return _infoFields;
            }
        }

        private Result CreateIssue()
        {
            var result = new Result();
            // Input children are collected outside the transaction, and the check runs only when
            // some good or scrap quantity was entered.
            var inputChildren = RoutingLine.Children.Where(c => c.Input).ToArray();
            if (RegisterGood && (GoodQty > 0 || ScrapQty > 0))
            {
                // The lambda fills the outer result object, so its contents survive even though
                // the transaction's return value is not used.
                HmSystemExtensions.InvokeInTransaction(() =>
                {
                    if (RoutingLine.Process.AutomaticallyIssueRw && inputChildren.Any())
                    {
                        result.Append(IssueHelper.CreateInputIssue(RoutingLine, GoodQty, ScrapQty));
                    }
                    // The output issue is created only on the last routing line, only when the
                    // work order type receives goods there, and only after a successful input
                    // issue.
                    if (result.Succeed && WorkOrder.WorkOrderType.GoodsReceiptOnLastProcess && RoutingLine.IsLast)
                    {
                        result.Append(IssueHelper.CreateOuptuIssue(RoutingLine, GoodQty, ScrapQty));
                    }

                    return result;
                });
            }
            return result;
        }

        /// <summary>
        /// Quantities are checked only when there is a routing line, the sheet can finish and
        /// quantities are counted. Scrap is not included in the total.
        /// </summary>
        public Result ValidateQty()
        {
            if (RoutingLine == null || !CanFinish || !RegisterGood)
                return new Result();
            var laborQty = RoutingLine.GetLaborQty();
            // For example, a plan of 100 with 80 already registered and GoodQty 30 gives 110,
            // which exceeds the plan and produces a warning or an error according to WoQtyExceed.
            var avaliableQty = GoodQty + laborQty;
            if (RoutingLine.WorkOrderLine.PlanQty < avaliableQty)
            {
                // Option values other than Warning and Denied fall through to the previous-process
                // check.
                switch (RoutingLine.Process.WoQtyExceed)
                {
                    case ChoiceOption.Warning:
                        return new Result().AddWarning("Próbujesz zarejestrować więcej niż zlecono");
                    case ChoiceOption.Denied:
                        return new Result().AddError("Nie można zarejestrować więcej niż zlecono");
                }
            }
            var prevProcessQty = RoutingLine.GetPrevProcessQty();
            // A null quantity for the previous process skips this check. Only the first exceeded
            // limit is reported.
            if (prevProcessQty != null && prevProcessQty < avaliableQty)
            {
                switch (RoutingLine.Process.PrevRpQtyExceed)
                {
                    case ChoiceOption.Warning:
                        return new Result().AddWarning("Próbujesz zarejestrować więcej niż wykonano w poprzednim procesie");
                    case ChoiceOption.Denied:
                        return new Result().AddError("Nie można zarejestrować więcej niż wykonano w poprzednim procesie");
                }
            }
            return new Result();
        }

        public void FixDecimalFeatures()
        {
            for (var index = 0;index <Features.Count; index ++)
            {
                var processFeature = Features[index];
                // typeof(decimal).ToString() yields "System.Decimal", so only features stored
                // under that type name are touched.
                if (processFeature.ValueType == typeof(decimal).ToString())
                {
                    // Commas become dots, so "12,5" turns into "12.5"; a null value stays null.
                    processFeature.Value = processFeature.Value?.Replace(',', '.');
                }
            }
        }
        /// <summary>
        /// Adds one empty entry for each visible feature that is not already listed, so values
        /// already posted are kept. Labor features are used for work orders, process features
        /// otherwise.
        /// </summary>
        public void SetFeatures()
        {
            if (Process == null)
                return;
            foreach (var visibleFeature in IsWorkOrder ? Process.VisibleLaborFeatures : Process.VisibleProcessFeatures)
            {
                var processFeatureDef = DbObject<ProcessFeatureDef>.Get(pfd => pfd.FeatureDefId == visibleFeature.Id && pfd.ProcessId == Process.Id);
                if (!Features.Any(pfd => pfd.ProcessFeatureDef == processFeatureDef))
                {
                    var item = new FeaturesAndProcessFeatureDefs
                    {
                        ProcessFeatureDef = processFeatureDef,
                        Value = string.Empty
                    };
                    Features.Add(item);
                }
            }
        }

        public Result FeaturesValid()
        {
            var result = new Result();
            if (Features == null)
                return result;
            foreach (var processFeature in Features)
            {
                var processFeatureDef = processFeature.ProcessFeatureDef;
                // Only a null value fails; an empty string, which is what SetFeatures puts in new
                // entries, passes.
                if (processFeatureDef.Required && processFeature.Value == null)
                {
                    var name = string.IsNullOrEmpty(processFeatureDef.FeatureDef.Name)
                        ? processFeatureDef.FeatureDef.Shortcut
                        : processFeatureDef.FeatureDef.Name;
                   result.AddError("Pole " + name + " jest wymagane");
                }    
            }
            return result;
        }
        /// <summary>
        /// Both sets are written as CSV under the host address, matching the keys StaffIds and
        /// RemovedStaffIds read.
        /// </summary>
        internal void SaveStaff()
        {
            UserData.SetValue(Settings.UserHostAddress, "Staff", StaffIds.ToCsv());
            UserData.SetValue(Settings.UserHostAddress, "RemovedStaff", RemovedStaffIds.ToCsv());
        }

        /// <summary>
        /// Clears only the stored list; the removed-staff set already loaded into this instance
        /// keeps its contents.
        /// </summary>
        void ClearRemovedStaff()
        {
            UserData.ClearData("RemovedStaff", Settings.UserHostAddress);
        }

        public Result ValidateTakenQty()
        {
            var result = new Result();
            // Applies only to the OrderedTaken method. For example, taken 10 and good 12 is an
            // error, while equal quantities pass.
            if (RegisterTaken && GoodQty > TakenQty)
            {
                result.AddError("Ilość wykonana nie może być większa od ilości pobranej.");
            }

            return result;
        }

        public string GetToDoQty()
        {
            string str = TimeRegisterSettings.Instance.GetToDoQty(this);
            if (str == null) str = ToDoQty.ToString();
            return str;
        }

        internal void AddToActiveOperation(DateTime? startDate = null)
        {
            if (CurrentEmployeeId == null)
                return;
            // Copied first because AddToStaff resets CurrentEmployeeId to null.
            var employeeId = CurrentEmployeeId.Value;
            AddToStaff();
            // Joins whatever operation is active for the first id the staff set enumerates. When
            // that operation cannot be found, the employee stays in staff without any labor being
            // started.
            var chooseEmployee = new ChooseModel(StaffIds.FirstOrDefault());
            var item = chooseEmployee.Items.FirstOrDefault();

            if (item == null)
            {
                return;
            }

            StartDate = startDate ?? item.StartDate;

            switch (item.Type)
            {
                case LaborType.TimeSheet:
                    ProcessId = item.ProcessId;
                    new SheetAllocator(this).StartLabor(DbObject<Employee>.Get(employeeId));
                    break;
                case LaborType.Labor:
                    // For labor items the item's ProcessId is used as the routing line id.
                    RoutingLineId = item.ProcessId;

                    // New allocators are built here because the kind comes from the item's type,
                    // while the cached Allocator may already hold the other kind.
                    new LaborAllocator(this).StartLabor(DbObject<Employee>.Get(employeeId));
                    break;
                default:
                    // By this point the employee has already been added to staff and saved.
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Deletes the employee's current labor or time sheet record without registering a finish,
        /// then drops the employee from staff. Unlike HideEmployee, the employee is not kept for
        /// the next Save.
        /// </summary>
        internal void RemoveFromActiveOperation()
        {
            if (CurrentEmployeeId == null)
                return;
            var employeeId = CurrentEmployeeId.Value;
            var chooseEmployee = new ChooseModel(employeeId);
            var item = chooseEmployee.Items.FirstOrDefault();

            if (item != null)
            {
                switch (item.Type)
                {
                    case LaborType.TimeSheet:
                        DbObject<EmployeeTimeSheet>.Get(item.Id).Delete();
                        break;
                    case LaborType.Labor:
                        DbObject<EmployeeLabor>.Get(item.Id).Delete();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            RemoveFromStaff(employeeId);
            CurrentEmployeeId = null;
        }

        internal void FinishActiveOperation()
        {

            if (CurrentEmployeeId == null)
                return;
            var employeeId = CurrentEmployeeId.Value;
            var chooseEmployee = new ChooseModel(employeeId);
            var item = chooseEmployee.Items.FirstOrDefault();

            if (item != null)
            {
                // The finish time comes from the database clock, not the web server's.
                FinishDate = CommonExtensions.GetDbNow();
                switch (item.Type)
                {
                    case LaborType.TimeSheet:
                        ProcessId = item.ProcessId;
                        new SheetAllocator(this).FinishLabor(DbObject<Employee>.Get(employeeId));
                        break;
                    case LaborType.Labor:
                        RoutingLineId = item.ProcessId;
                        new LaborAllocator(this).FinishLabor(DbObject<Employee>.Get(employeeId));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            // Runs even when no active operation was found, so the employee always leaves staff.
            RemoveFromStaff(employeeId);
            CurrentEmployeeId = null;
        }

        internal void HideEmployee()
        {
            if (CurrentEmployeeId == null)
                return;
            var employeeId = CurrentEmployeeId.Value;
            // Added before RemoveFromStaff because that call persists both sets, and this addition
            // is stored with them.
            RemovedStaffIds.Add(employeeId);
            RemoveFromStaff(employeeId);
            CurrentEmployeeId = null;
        }
        internal void AddToStaff()
        {
            if (CurrentEmployeeId == null)
                return;
            // Adding an employee who is already in staff changes nothing, but the lists are still
            // saved and the current selection is cleared.
            StaffIds.Add(CurrentEmployeeId.Value);
            SaveStaff();
            CurrentEmployeeId = null;
        }
        internal void RemoveFromStaff(int employeeId)
        {
            // Persists both staff sets, not just this one.
            StaffIds.Remove(employeeId);
            SaveStaff();
        }
        private IEnumerable<MachineListItem> CreateMachineItems(IEnumerable<Machine> machines, string sourceName)
        {
            return machines.Select((machine) =>
            {
                // An item is preselected when it matches the chosen MachineId. The projection is
                // lazy and is evaluated only when the sequence is read.
                return new MachineListItem(machine) { Selected = MachineId == machine.Id, SourceName = sourceName };
            });
        }
        #endregion
    }
}
