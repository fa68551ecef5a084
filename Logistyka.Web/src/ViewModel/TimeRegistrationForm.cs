/*
 * Builds the Worm form definitions for a step-by-step time-registration flow that works on one
 * TimeSheetData model: choosing employees, scanning an activity, picking a machine, entering times
 * and quantities, keeping scrap and event lists, editing per-employee times and showing a summary.
 * Every public method starts from GetForm, either directly or through Base or GetListForm, and
 * then chains field declarations. The form framework evaluates each field's RenderIf predicate,
 * prefix trigger and validator against the model. Values later steps depend on, such as
 * EmployeeIds, ScheduleId, MachineId and EmployeesTime, are emitted again as hidden fields on each
 * step that must keep them. What is shown is driven by Settings.Instance flags and by the
 * process's TimeRegistrationMethod.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Logistyka.Web.Controllers;
using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;
using Worm.Ui.Core;

namespace Logistyka.Web.ViewModel
{
    /// <summary>
    /// Each step method returns a fresh Form&lt;TimeSheetData&gt;; the class keeps no state of its
    /// own beyond the controller passed to FormBase.
    /// </summary>
    public class TimeRegistrationForm : FormBase
    {
        public TimeRegistrationForm(SessionController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Every form in this class is created here, so all steps are bound to the same controller.
        /// </summary>
        private Form<TimeSheetData> GetForm(TimeSheetData data)
        {
            return _controller.GetForm<TimeSheetData>(data);
        }

        public Form<TimeSheetData> Employee(TimeSheetData data)
        {
            var form = GetForm(data);
            form.SetTitle("Pracownicy");
            form.Info = "Zeskanuj/wprowad kod pracownika";
            // A null EnterUrl falls back to Home/Index.
            form.ReturnUrl = data.EnterUrl ?? _controller.UrlHelper.Action("Index", "Home");

            // The staff button appears only while no employee has been picked yet and saving staff
            // is enabled.
            form.MenuButton(" ", "staff")
                .SetUrl(_controller.UrlHelper.Action("Staff", "TimeRegistration"))
                .RenderIf(m => Settings.Instance.AllowSaveStaff && !m.EmployeeIds.Any());

            // The count is display-only and marked "current" as the active prompt; f is kept so
            // the employee picker can be attached to it below.
            var f = form.Field(m => m.Employees.Count())
                .RenderIf(m => !m.HasStaff)
                .DontSend()
                .ReadOnly()
                .WithLabel("Pracownicy")
                .WithClass("current");
            if (Settings.Instance.AllowEmployeeList)
            {
                // Rows are keyed by Id; Id and Text are also carried as hidden columns alongside
                // the visible name column.
                var listBuilder = new ListBuilder<SelectListItem<Employee>>(e => e.Id, true,
                    new Column<SelectListItem<Employee>>(e => e.Text, "Pracownik"),
                    new HiddenColumn<SelectListItem<Employee>>(e => e.Id),
                    new HiddenColumn<SelectListItem<Employee>>(e => e.Text));
                var feature = Settings.Instance.EmployeeFilterFeature;
                // A filter is added only when a filter feature is configured. Its choices are the
                // feature dictionary's ValueText entries, and each row is matched on that
                // employee's feature value, which is null when the row's Value is null.
                if (feature != null)
                {
                    listBuilder.Filter = new TableFilter<Employee>(Settings.Instance.EmployeeFilterFeatureName, feature.Dictionary.Items.Select(di => di.ValueText))
                    {
                        Value = listItem => ((Employee)listItem.Value)?.Features[Settings.Instance.EmployeeFilterFeatureName].GetValue<string>(),
                        AllValueHeader = "Wszyscy"
                    };
                }
                // The picker is attached to the count field and posts under the name
                // "AvaliableEmployees".
                f.AvailableValues(m => m.AvaliableEmployees, listBuilder, m => "AvaliableEmployees");
            }

            // Only one of the two scan inputs is declared: a code-based lookup with an empty
            // prefix, or a direct id with EmployeePrefix.
            if (Settings.Instance.AllowEmployeeByIdentyficator)
            {
                form.Field(m => m.EmployeeCode)
                    .RenderIf(m => !m.HasStaff)
                    .PrefixTrigger(Settings.EmptyPrefix)
                    .SetKeyboardDisabled(Settings.Instance.DisableKeyboardInput)
                    .WithValidate(m =>
                    {
                        var validResult = new Result();
                        // GetEmployee reports problems by adding them to validResult; its return
                        // value is not used here, only the collected errors.
                        EmployeeUserExtension.GetEmployee(m.EmployeeCode, validResult);
                        return validResult;
                    })
                    .Hidden();
            }
            else
            {
                // When EmployeePrefix is empty this field never renders, so in that configuration
                // employees can only be chosen from the list.
                form.Field(m => m.CurrentEmployeeId)
                    .RenderIf(m => !string.IsNullOrEmpty(Settings.Instance.EmployeePrefix) && !m.HasStaff)
                    .PrefixTrigger(Settings.Instance.EmployeePrefix)
                    .SetKeyboardDisabled(Settings.Instance.DisableKeyboardInput)
                    .WithValidate(m =>
                    {
                        // An empty id passes validation, so the form can be submitted without a
                        // scan.
                        if (!m.CurrentEmployeeId.HasValue) return new Result();

                        return ValidateEmployee(m);
                    })
                    .Hidden();
            }

            // The accumulated selection travels as a hidden field between requests.
            form.Field(m => m.EmployeeIds)
                .Hidden();
            form.Field(m => m.Employees)
                .RenderIf(m => !m.HasStaff)
                .WithLabel("Pracownik")
                .DontSend();

            // With staff assigned, the editable list is replaced by joined names; for example, two
            // employees named X and Y give "X, Y".
            form.Field(m => string.Join(", ", m.Employees.Select(e => e.EmployeeName)))
                .RenderIf(m => m.HasStaff)
                .ReadOnly()
                .DontSend()
                .WithLabel("Obsada");

            // ScheduleId and MachineId are emitted only when they differ from DbObject.ZeroId.
            form.Field(m => m.ScheduleId)
                .RenderIf(m => m.ScheduleId != DbObject.ZeroId)
                .Hidden();

            form.Field(m => m.MachineId)
                .RenderIf(m => m.MachineId != DbObject.ZeroId)
                .Hidden();

            return form;
        }

        public Form<TimeSheetData> Action(TimeSheetData model)
        {
            var form = GetForm(model);
            form.SetTitle("Czynność");
            form.Info = "Zeskanuj kod czynności";
            // Going back returns to AddEmployee with the ids as CSV plus the current filter, so
            // the selection survives the back step.
            form.ReturnUrl = _controller.UrlHelper.Action("AddEmployee", "TimeRegistration",
                new
                {
                    ids = model.EmployeeIds.ToCsv(),
                    employeeFilter = model.EmployeeFilter
                });

            CreateStaffField(model, form);

            // RoutingLineId is declared twice: once as a read-only "current" prompt, and once as
            // the hidden scan target below.
            form.Field(m => m.RoutingLineId)
                .WithLabel("Podaj czynność")
                .DontSend()
                .ReadOnly()
                .WithClass("current");

            // The scan input exists only in labor mode, and a scanned routing line is rejected if
            // its work order is in a blocked state.
            form.Field(m => m.RoutingLineId)
                .RenderIf(m => Settings.Instance.IsRcpLaborMode)
                .PrefixTrigger(Settings.Instance.RoutingLinePrefix)
                .Hidden()
                .WithValidate(CheckIsAllowedState);

            // In sheet mode a process is scanned instead of a routing line.
            form.Field(m => m.ProcessId)
                .RenderIf(m => Settings.Instance.IsRcpSheetMode)
                .PrefixTrigger(Settings.Instance.ProcessPrefix)
                .Hidden();

            form.Field(m => m.EmployeeIds)
                .Hidden();

            form.Field(m => m.ScanedCode)
                .Hidden();

            return form;
        }

        /// <summary>
        /// Returns an empty result when there is no work order. Otherwise it adds an error naming
        /// the order shortcut and its state description when that state is in the production
        /// module's blocked list.
        /// </summary>
        private static Result CheckIsAllowedState(TimeSheetData data)
        {
            Result result = new Result();
            WorkOrder workOrder = data.WorkOrder;
            if (workOrder != null)
            {
                if (ManufactureModule.Settings.WorkOrderLaborBlockedWorkOrderStates.Select(ps => ps.State).Contains(
                        workOrder.WorkOrderState
                       ))
                {
                    result.AddError("Zlecenie: " + workOrder.Shortcut + ". Rejestracja dla zleceń o statusie '" +
                                    workOrder.WorkOrderState.GetDescription() +
                                    "' jest zablokowana w ustwieniach Produkcji.");
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the time and quantity entry step on top of Base. Which date or time inputs appear
        /// is decided by the process's TimeRegistrationMethod.
        /// </summary>
        public Form<TimeSheetData> Register(TimeSheetData data, string returnUrl)
        {
            // A lifted comparison of nullable dates is false when either date is null, so a
            // missing start or finish raises no error here.
            Func<TimeSheetData, Result> ValidateInterval()
            {
                return m => m.FinishDate < m.StartDate ? new Result().AddError("Data Koniec nie może być wcześniejsza niż Początek.") : null;
            }

            var form = Base(data, returnUrl);

            // The title lists the sections to fill in. For example, with CanFinish true, a null
            // Process (null differs from NotWritten) and RegisterGood true, it reads "Czasu,
            // Ilości wykonane". With CanFinish false it is an empty string.
            var headers = new List<string>();
            if (data.CanFinish)
            {
                if (data.Process?.TimeLogging != TimeRegistrationMethod.NotWritten)
                    headers.Add("Czasu");

                if (data.RegisterGood)
                    headers.Add("Ilości wykonane");
            }
            form.SetTitle(string.Join(", ", headers.ToArray()));

            form.Field(m => m.MachineId)
                .RenderIf(m => m.Machine != null)
                .Hidden();
            // Outside StartAndFinish, an existing start date is shown read-only. Under
            // StartAndFinish, the next field makes it editable instead.
            form.Field(m => m.StartDate)
                .RenderIf(m => m.CanFinish && m.StartDate.HasValue && m.Process?.TimeLogging != TimeRegistrationMethod.StartAndFinish)
                .ReadOnly();
            form.Field(m => m.StartDate)
                .RenderIf(m => m.CanFinish && m.Process?.TimeLogging == TimeRegistrationMethod.StartAndFinish)
                .WithClass("datetime");
            form.Field(m => m.FinishDate)
                .RenderIf(m => m.CanFinish && m.Process?.TimeLogging == TimeRegistrationMethod.StartAndFinish)
                .WithValidate(ValidateInterval())
                .WithClass("datetime");
            // For OnlyStart the FinishDate field gets the "date" class rather than "datetime".
            form.Field(m => m.FinishDate)
                .RenderIf(m => m.CanFinish && m.Process?.TimeLogging == TimeRegistrationMethod.OnlyStart)
                .WithClass("date");

            form.Field(m => m.LaborTime)
                .RenderIf(m => m.CanFinish && m.Process?.TimeLogging == TimeRegistrationMethod.LaborTimeOnly);

            // The quantity still to do is display-only and is computed by the model for work
            // orders.
            form.Field(m => m.GetToDoQty())
                .WithLabel("Ilość do wykonania")
                .RenderIf(m => m.WorkOrder != null)
                .ReadOnly()
                .DontSend();

            // Each quantity input requires both its Register flag and CanFinish.
            form.Field(m => m.TakenQty)
                .RenderIf(m => m.RegisterTaken && m.CanFinish)
                .WithValidate(m => m.ValidateTakenQty());

            form.Field(m => m.GoodQty)
                .RenderIf(m => m.RegisterGood && m.CanFinish)
                .WithValidate(m => m.ValidateQty());

            form.Field(m => m.ScrapQty)
                .RenderIf(m => m.RegisterScrap && m.CanFinish);

            form.Field(m => m.ScheduleId)
                .Hidden();

            form.Field(m => m.Features)
                .RenderIf(m => m.CanFinish)
                .WithValidate(m => m.FeaturesValid());

            // Scrap and event entry exist only for work orders; a scanned code carrying the
            // configured prefix is routed into CurrentScrapId or CurrentEventId.
            form.Field(m => m.Scraps)
                .RenderIf(m => m.IsWorkOrder && m.RegisterScrapReason && m.CanFinish)
                .WithLabel("Braki")
                .WithInfo("Zeskanuj/wprowadź kod braku")
                .SetKeyboardDisabled(Settings.Instance.DisableKeyboardInput)
                .PrefixTrigger(Settings.Instance.ScrapPrefix, m => m.CurrentScrapId);

            form.Field(m => m.Events)
                .RenderIf(m => m.IsWorkOrder && m.CanFinish)
                .WithLabel("Przestoje")
                .SetKeyboardDisabled(Settings.Instance.DisableKeyboardInput)
                .PrefixTrigger(Settings.Instance.EventPrefix, m => m.CurrentEventId)
                .WithInfo("Zeskanuj/wprowadź kod przestoju");

            // The next button label is recomputed from the model; see GetRegisterButton.
            form.GetNextButton(GetRegisterButton());

            return form;
        }

        /// <summary>
        /// Builds the shared header used by Register and Machine. A process without a work order
        /// counts as an employee sheet.
        /// </summary>
        public Form<TimeSheetData> Base(TimeSheetData model, string returnUrl, bool showMachine = true)
        {
            bool IsEmployeeSheet(TimeSheetData m)
            {
                return m.Process != null && m.WorkOrder == null;
            }

            var form = GetForm(model);
            // An empty returnUrl falls back to SelectAction with the employee ids as CSV.
            form.ReturnUrl = string.IsNullOrEmpty(returnUrl)
                ? _controller.UrlHelper.Action("SelectAction", "TimeRegistration", new { ids = model.EmployeeIds.ToCsv() })
                : returnUrl;
            CreateStaffField(model, form);
            form.Field(m => m.EmployeeIds)
                .Hidden();

            form.Field(m => m.RoutingLineId)
                .RenderIf(m => m.IsWorkOrder)
                .Hidden();

            // When the model supplies InfoFields, they replace all of the standard descriptive
            // fields below.
            if (model.InfoFields.Any())
            {
                foreach (var field in model.InfoFields)
                {
                    // Each iteration of foreach gets its own field variable, so every lambda reads
                    // its own property. Each info field is read-only and unsent, with an optional
                    // column and button.
                    var f = form.Field(m => field.Property(m)).WithLabel(field.Header).DontSend().ReadOnly();
                    if (field.Column != null)
                    {
                        f.SetColumn(field.Column.Value);
                    }
                    var button = field.Button;
                    if (button != null)
                    {
                        f.WithButton(button.Title, button.Value, button.Class, button.Name);
                    }
                }
            }
            else
            {
                form.Field(m => m.RoutingLine)
                    .RenderIf(m => m.IsWorkOrder)
                    .ReadOnly()
                    .DontSend();
                // Machine passes showMachine false because it draws its own machine field.
                if (showMachine)
                {
                    var machineField = form.Field(m => m.MachineShortcut)
                        .SetColumn(1)
                        .RenderIf(m => m.Machine != null)
                        .ReadOnly()
                        .DontSend();
                    // The change button needs a non-null ScheduleId and the
                    // AllowChangeScheduleMachine setting.
                    if (model.ScheduleId != null && Settings.Instance.AllowChangeScheduleMachine)
                    {
                        machineField.WithButton("Zmień", "Machine", null, "Lista");
                    }
                }

                form.Field(m => m.SalesOrder)
                    .RenderIf(m => m.HasSalesOrder)
                    .ReadOnly()
                    .DontSend();
                form.Field(m => m.Order)
                    .RenderIf(m => m.IsWorkOrder)
                    .ReadOnly()
                    .DontSend();
                form.Field(m => m.Item)
                    .RenderIf(m => m.IsWorkOrder)
                    .SetColumn(1)
                    .ReadOnly()
                    .DontSend();
                form.Field(m => m.Process)
                    .RenderIf(IsEmployeeSheet)
                    .ReadOnly()
                    .DontSend();
            }
            // ProcessId is carried only for employee sheets; EmployeesTime is always carried.
            form.Field(m => m.ProcessId)
                .RenderIf(IsEmployeeSheet)
                .Hidden();
            form.Field(m => m.EmployeesTime)
                .Hidden();
            return form;
        }

        /// <summary>
        /// The label is chosen once from the model at build time, not per render.
        /// </summary>
        private static void CreateStaffField(TimeSheetData model, Form<TimeSheetData> form)
        {
            var field =
                form.Field(m => string.Join(", ", m.Employees.Select(e => e.EmployeeName)))
                    .ReadOnly()
                    .DontSend()
                    .WithLabel(model.HasStaff ? "Obsada" : "Pracownicy");

            // The "Lista" button opens the per-employee time list and is offered only when
            // per-employee time is allowed.
            if (model.AllowPerEmployeeTime)
            {
                field.WithButton("Lista", "Employees", "list", "Lista");
            }
        }

        /// <summary>
        /// Returns "Dalej" unless a machine is set and either a process or a routing line is
        /// present. In that case it returns "Start" when the sheet cannot finish yet and "Zakończ"
        /// otherwise. For example, RoutingLine set, IsMachineSet true and CanFinish false gives
        /// "Start".
        /// </summary>
        private static Func<TimeSheetData, string> GetRegisterButton()
        {
            return m =>
            {
                if (!(m.Process != null && m.IsMachineSet) &&
                    !(m.RoutingLine != null && m.IsMachineSet))
                    return "Dalej";

                return !m.CanFinish ? "Start" : "Zakończ";
            };
        }

        /// <summary>
        /// Podsumowanie
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public Form<TimeSheetData> Result(TimeSheetData model)
        {
            var form = GetForm(model);
            form.SetTitle("Podsumowanie");

            form.Field(m => m.EmployeeIds)
                .Hidden();

            form.Field(m => m.WorkOrder.Shortcut)
                .RenderIf(m => m.IsWorkOrder)
                .WithLabel("Zlecenie")
                .ReadOnly();
            // The time fields depend on the logging method. OnlyStop and StartAndFinish show both
            // dates, while a null Process or any method without a case shows no time field.
            switch (model.Process?.TimeLogging)
            {
                case TimeRegistrationMethod.OnlyStart:
                    form.Field(m => m.StartDate)
                        .WithLabel("Data")
                        .ReadOnly();
                    break;
                case TimeRegistrationMethod.LaborTimeOnly:
                    form.Field(m => m.LaborTime)
                        .WithLabel("Czas")
                        .ReadOnly();
                    break;
                case TimeRegistrationMethod.OnlyStop:
                case TimeRegistrationMethod.StartAndFinish:
                    form.Field(m => m.StartDate)
                        .WithLabel("Data rozpoczęcia")
                        .ReadOnly();
                    form.Field(m => m.FinishDate)
                        .WithLabel("Data zakończenia")
                        .ReadOnly();
                    break;
            }

            form.Field(m => m.TakenQty)
                .RenderIf(m => m.RegisterTaken)
                .ReadOnly();
            form.Field(m => m.GoodQty)
                .RenderIf(m => m.RegisterGood)
                .ReadOnly();
            // The scrap quantity is also shown when only taken quantity is registered.
            form.Field(m => m.ScrapQty)
                .RenderIf(m => m.RegisterScrap || m.RegisterTaken)
                .ReadOnly();

            // Downtime totals appear only when at least one event exists.
            form.Field(m => m.EventsTime)
                .RenderIf(m => m.Events.Any())
                .WithLabel("Przestoje")
                .ReadOnly();

            form.GetNextButton(m => "Nowa");

            return form;
        }

        public Form<TimeSheetData> Machine(TimeSheetData model, string returnUrl)
        {
            // Base is called with showMachine false so that the machine is not shown twice.
            var form = Base(model, returnUrl, false);
            form.SetTitle("Maszyna");
            form.Info = "Zeskanuj/wprowad kod maszyny";

            // Shows the current machine's shortcut, or "Brak" when no machine is resolved.
            var field = form.Field(m => m.Machine != null ? m.MachineShortcut : "Brak")
                .WithLabel("Maszyna")
                .ReadOnly()
                .DontSend()
                .WithClass("current");
            // The picker is built only when some machine source is enabled; None is removed from
            // the set flags.
            if (Settings.Instance.MachineList != MachineSource.None)
            {
                var allowedSources = Settings.Instance.MachineList.GetFlags()
                    .Cast<MachineSource>().Except(new[] { MachineSource.None });

                // The current MachineId is preselected, and a choice posts as "SelectedMachineId".
                var listBuilder = new ListBuilder<MachineListItem>(e => e.Id, false,
                    new Column<MachineListItem>(e => e.Text, "Maszyna"),
                    new HiddenColumn<MachineListItem>(e => e.Id),
                    new HiddenColumn<MachineListItem>(e => e.Text))
                {
                    SelectedValue = () => model.MachineId
                };
                field.AvailableValues(m => m.AvaliableMachines, listBuilder, m => "SelectedMachineId");

                // The sources are materialized once. A source filter appears only when more than
                // one source is enabled, and each row is matched on its SourceName.
                var machineSources = allowedSources as MachineSource[] ?? allowedSources.ToArray();
                if ((machineSources.Count() > 1))
                {
                    listBuilder.Filter = new TableFilter<MachineListItem>("Dostępne maszyny z", machineSources.Select(s => s.GetDescription()))
                    {
                        Value = mli => ((MachineListItem)mli)?.SourceName
                    };
                }
            }
            // A scan with MachinePrefix fills the hidden MachineId and submits immediately, after
            // ValidateMachine.
            form.Field(m => m.MachineId)
                .WithValidate(ValidateMachine())
                .PrefixTrigger(Settings.Instance.MachinePrefix)
                .Hidden()
                .SetKeyboardDisabled(Settings.Instance.DisableKeyboardInput)
                .WithSubmit();
            form.Field(m => m.ScheduleId)
                .RenderIf(m => m.ScheduleId != null)
                .Hidden();

            return form;
        }

        /// <summary>
        /// Fails when no machine resolves from the id. Otherwise it compares the machine's work
        /// center with the sheet's using the null-tolerant static Equals. The comparison always
        /// runs for work orders. For other sheets it runs only when RcpTsDoNotCheckWorkCenter is
        /// false, so a non-work-order sheet with that setting true always passes.
        /// </summary>
        private static Func<TimeSheetData, Result> ValidateMachine()
        {
            return m => m.Machine == null
                ? new Result().AddError($"Brak maszyny o id={m.MachineId}")
                : (!m.IsWorkOrder && !Settings.Instance.RcpTsDoNotCheckWorkCenter || m.IsWorkOrder) && !Equals(m.Machine.WorkCenter, m.WorkCenter) ? new Result().AddError($"Maszyna '{m.Machine}' niezgodna z stanowiskiem '{m.WorkCenter}'") : new Result();
        }

        public Form<TimeSheetData> Staff(TimeSheetData model)
        {
            var form = GetForm(model);
            form.SetTitle("Obsada stanowiska");
            // Going back returns to AddEmployee with only the employee filter.
            form.ReturnUrl = _controller.UrlHelper.Action("AddEmployee", "TimeRegistration", new { employeeFilter = model.EmployeeFilter });
            // Each scan adds one employee through CurrentEmployeeId, while StaffIds carries the
            // staff collected so far.
            form.Field(m => m.CurrentEmployeeId)
                .PrefixTrigger(Settings.Instance.EmployeePrefix)
                .WithLabel("Dodaj pracownika")
                .WithInfo("Zeskanuj/wprowadź kod pracownika")
                .WithValidate(ValidateEmployee)
                .SetKeyboardDisabled(Settings.Instance.DisableKeyboardInput);

            form.Field(m => m.Employees)
                .WithLabel("Pracownik")
                .DontSend();

            form.Field(m => m.StaffIds)
                .Hidden();
            form.GetPrevButton(m => "Powrót");

            return form;
        }

        /// <summary>
        /// No id gives an empty result. An unknown id or an inactive employee returns its error
        /// right away, so at most one error is added.
        /// </summary>
        private static Result ValidateEmployee(TimeSheetData timeSheet)
        {
            Result result = new Result();
            if (timeSheet.CurrentEmployeeId.HasValue)
            {
                Employee employee = DbObject<Employee>.Get(timeSheet.CurrentEmployeeId);
                if (employee == null)
                {
                    return result.AddError(string.Format("Brak pracownika o Id={0}", timeSheet.CurrentEmployeeId));
                }
                if (employee.State == EmployeeState.Inactive)
                {
                    return result.AddError("Pracownik " + employee.EmployeeName + " jest nieaktywny.");
                }
            }
            return result;
        }

        public Form<TimeSheetData> Scrap(TimeSheetData data, string returnUrl)
        {
            // The scrap list is built on GetListForm so that the values entered in Register are
            // carried along.
            var form = GetListForm(data);
            form.SetTitle("Lista braków");
            // Posted as "addId" and submitted on scan. It shows only when every scrap already has
            // a quantity, which includes an empty list, since All is true for no items.
            form.Field(m => m.CurrentScrapId)
                .SetName("addId")
                .WithLabel("Dodaj brak")
                .WithSubmit()
                .PrefixTrigger(Settings.Instance.ScrapPrefix)
                .RenderIf(m => m.Scraps.All(sc => sc.Quantity.HasValue))
                .SetKeyboardDisabled(Settings.Instance.DisableKeyboardInput);
            form.Field(m => m.Scraps)
                .WithLabel("Lista braków")
                .WithItems()
                .ReadOnly();

            form.ReturnUrl = returnUrl;
            // The other list and the per-employee times are carried hidden so that moving between
            // subforms does not drop them.
            form.Field(m => m.Events)
                .RenderIf(m => m.IsWorkOrder)
                .Hidden();
            form.Field(m => m.EmployeesTime)
                .Hidden();
            form.GetPrevButton(m => "Powrót");
            return form;
        }

        /// <summary>
        /// Same pattern as Scrap, with a picker over AvailableEvents showing "Kod" and "Nazwa"
        /// columns.
        /// </summary>
        public Form<TimeSheetData> Event(TimeSheetData data, string returnUrl)
        {
            var form = GetListForm(data);
            form.SetTitle("Lista przestojów");

            form.Field(m => m.CurrentScrapId)
                .SetName("addId")
                .WithLabel("Dodaj przestój")
                .WithSubmit()
                .PrefixTrigger(Settings.Instance.EventPrefix)
                .RenderIf(m => m.Events.All(ev => ev.Quantity.HasValue))
                .AvailableValues(m => m.AvailableEvents,
                    new ListBuilder<Event>(m => m.Id, false,
                        new Column<Event>(m => m.Shortcut, "Kod"),
                        new Column<Event>(m => m.Name, "Nazwa")), null)
                .SetKeyboardDisabled(Settings.Instance.DisableKeyboardInput);

            form.Field(m => m.Events)
                .WithLabel("Lista przestojów")
                .WithItems()
                .ReadOnly();

            form.ReturnUrl = returnUrl;
            form.Field(m => m.Scraps)
                .RenderIf(m => m.IsWorkOrder)
                .Hidden();
            form.Field(m => m.EmployeesTime)
                .Hidden();
            form.GetPrevButton(m => "Powrót");
            return form;
        }

        /// <summary>
        /// Carries the values entered in Register as hidden fields, each only when it has a value
        /// or its flag is set, so the list subforms can return them.
        /// </summary>
        private Form<TimeSheetData> GetListForm(TimeSheetData model)
        {
            var form = GetForm(model);
            form.Field(m => m.EmployeeIds)
                .Hidden();
            form.Field(m => m.ScheduleId)
                .Hidden();
            form.Field(m => m.MachineId)
                .RenderIf(m => m.Machine != null)
                .Hidden();
            form.Field(m => m.RoutingLineId)
                .Hidden();
            form.Field(m => m.StartDate)
                .RenderIf(m => m.StartDate.HasValue)
                .Hidden();
            form.Field(m => m.FinishDate)
                .RenderIf(m => m.FinishDate.HasValue)
                .Hidden();
            form.Field(m => m.LaborTime)
                .RenderIf(m => m.LaborTime > 0)
                .Hidden();
            form.Field(m => m.TakenQty)
                .RenderIf(m => m.RegisterTaken)
                .Hidden();
            form.Field(m => m.GoodQty)
                .RenderIf(m => m.RegisterGood)
                .Hidden();
            form.Field(m => m.ScrapQty)
                .RenderIf(m => m.RegisterScrap)
                .Hidden();
            form.Field(m => m.Features)
                .Hidden();
            return form;
        }

        /// <summary>
        /// Without a selected employee, it lists each employee's time with a "Zmień" button whose
        /// value is that employee's id. With one selected, it shows that employee's time inputs.
        /// </summary>
        public Form<TimeSheetData> EmployeeTimeForm(TimeSheetData data, string returnUrl)
        {
            // Produces indexed names such as "EmployeesTime[1].StartDate", which target one
            // element of the collection.
            string GetFieldName(string property, int index)
            {
                return $"{nameof(data.EmployeesTime)}[{index}].{property}";
            }

            var form = GetListForm(data);
            // The name part is null when the Get call returns null.
            form.Title = string.Format(TitleFormat, "Czas pracownika ", DbObject<Employee>.Get(data.CurrentEmployeeId)?.EmployeeName);
            foreach (var et in data.EmployeesTime)
            {
                // The foreach variable et is fresh per iteration, so each row and button shows its
                // own employee.
                form.Field(m => et)
                    .RenderIf(m => m.CurrentEmployeeId == null)
                    .ReadOnly()
                    .DontSend()
                    .WithLabel(et.EmployeeName)
                    .WithButton("Zmień", et.EmployeeId.ToString(), null, null);
            }

            if (data.CurrentEmployeeId.HasValue)
            {
                // The position in EmployeesTime drives the field names. For ids [7, 12] with
                // current 12, i is 1; IndexOf gives -1 when the id is absent.
                var i = data.EmployeesTime.Select(et => et.EmployeeId).ToList()
                    .IndexOf(data.CurrentEmployeeId.Value);
                form.Field(m => m.GetEmployeeTime(data.CurrentEmployeeId.Value).StartDate)
                    .RenderIf(m => m.Process?.TimeLogging == TimeRegistrationMethod.StartAndFinish)
                    .WithClass("datetime")
                    .SetName(GetFieldName(nameof(EmployeeTime.StartDate), i));
                form.Field(m => m.GetEmployeeTime(data.CurrentEmployeeId.Value).FinishDate)
                    .RenderIf(m => m.Process?.TimeLogging == TimeRegistrationMethod.StartAndFinish)
                    .WithClass("datetime")
                    .SetName(GetFieldName(nameof(EmployeeTime.FinishDate), i));
                form.Field(m => m.GetEmployeeTime(data.CurrentEmployeeId.Value).LaborTime)
                    .RenderIf(m => m.Process?.TimeLogging == TimeRegistrationMethod.LaborTimeOnly)
                    .SetName(GetFieldName(nameof(EmployeeTime.LaborTime), i));
            }
            form.Field(m => m.EmployeesTime)
                .Hidden();
            form.ReturnUrl = returnUrl;

            form.Field(m => m.Events)
                .RenderIf(m => m.IsWorkOrder)
                .Hidden();
            form.Field(m => m.Scraps)
                .RenderIf(m => m.IsWorkOrder)
                .Hidden();

            form.GetPrevButton(m => "Powrót");
            // "Zapisz" is offered only while one employee's time is being edited; otherwise the
            // label is an empty string.
            form.GetNextButton(m => m.CurrentEmployeeId != null ? "Zapisz" : "");
            return form;
        }
    }
}
