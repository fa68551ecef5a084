/*
 * Builds the form definitions for the task screens: a filterable schedule list, work-center and
 * machine pickers, a schedule details page with action buttons, and one form per action (move,
 * return, issue, close, usage), plus lot allocation and an issued-lot list. Every form is created
 * through GetForm, which tags it with the Task module, and then gets its title, buttons, return
 * URL and fields. Action forms share a header built by ActionForm, whose return URL points back to
 * Details for the same schedule, so the user goes from List to Details to an action and back.
 * Problems are reported with _controller.AddError, and the form is still returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Routing;
using Logistyka.Web.Controllers;
using Logistyka.Web.Models;
using Logistyka.Web.Models.Task;
using Logistyka.Web.Models.WorkInProgress;
using Lorvirix.Priroren;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Lorvirix.Manufacture.Location;
using Lorvirix.Manufacture.Location.WorkInProgress.Models;
using Worm;

namespace Logistyka.Web.ViewModel
{
    /// <summary>
    /// Each public method only configures and returns a form for the given model. Validators and
    /// row classes are passed as lambdas, and nothing is saved here.
    /// </summary>
    public class TaskForm : FormBase
    {
       /// <summary>
       /// The controller goes to FormBase, and the _controller field used by every method here is
       /// inherited from it.
       /// </summary>
       public TaskForm(SessionController controller) : base(controller)
        {
        }


        public Form<TaskList> List(TaskList model)
        {
            var form = GetForm(model);
            // The scan hint appears only when a schedule prefix is configured. For example, with a
            // prefix the text is "Wybierz/skanuj process", and without one it is "Wybierz
            // process".
            form.Info = "Wybierz" + (string.IsNullOrEmpty(Settings.Instance.SchedulePrefix) ? String.Empty : "/skanuj") + " process";
            form.PrevButton = "Powrót";
            // When the caller gave no return URL, the back button falls back to the Home Index
            // page.
            form.ReturnUrl = model.ReturnUrl ?? _controller.UrlHelper.Action("Index", "Home");
            form.Field(m => m.ReturnUrl).Hidden();
            form.Field(m => m.ChoosedUrl).Hidden();

            if (model.WorkCenter != null)
            {
                // This line assigns the title, so it replaces whatever GetForm set. The machine,
                // date and prefix parts below append to it. When there is no work center, they
                // append to the earlier title instead.
                form.Title = string.Format(TitleFormat, "ST:", model.WorkCenter.Shortcut);
            }
            if (model.Machine != null)
            {
                form.Title += string.Format(TitleFormat, "MA:", model.Machine.Shortcut);
            }
            // Only Today and Overdue add a date tag. All, and any other value, leaves the title as
            // it is.
            switch (model.DateFilter)
            {
                case DateFilter.Today:
                    form.Title += string.Format(TitleFormat, "DT:", "na dziś");
                    break;
                case DateFilter.Overdue:
                    form.Title += string.Format(TitleFormat, "DT:", "zaległe");
                    break;
            }

            // The icon class shows whether a filter is active, and ZeroId means no work center or
            // machine is chosen. Each button opens the matching Task filter action, carrying
            // ReturnUrl and ChoosedUrl with it.
            form.MenuButton(" ", model.WorkCenterId != DbObject.ZeroId ? "workCenterOn" : "workCenterOff").SetUrl(GetReturnUrl(model, "WorkCenter"));
            form.MenuButton(" ", model.MachineId != DbObject.ZeroId ? "machineOn" : "machineOff").SetUrl(GetReturnUrl(model, "Machine"));
            // The date icon has three states: All gives dateAll, Today gives dateToday, and every
            // other value gives datePrev.
            form.MenuButton(" ", model.DateFilter == DateFilter.All ? "dateAll" : (model.DateFilter == DateFilter.Today ? "dateToday" : "datePrev"))
                .SetUrl(GetReturnUrl(model, "Date"));
            form.MenuButton(" ", "staff").SetUrl(GetReturnUrl(model, "Staff"));

            // The schedule is picked from the Lines table. SelectedValue is a lambda, so the
            // highlighted row follows model.ScheduleId when the table reads it. Validation reports
            // the model's LoadResult.
            form.Field(m => m.ScheduleId).AvailableValues(m => m.Lines,
                new TableBuilder<Line>(m => m.ScheduleId, TaskList.Columns) { HtmlClass = "smallNorm", SelectedValue = () => model.ScheduleId })
                .WithValidate(m => m.LoadResult);

            form.Field(m => m.WorkOrderId).Hidden();
            // The hidden scan field is added only when a schedule prefix exists. Input starting
            // with that prefix fills ScanedScheduleId.
            if (!string.IsNullOrEmpty(Settings.Instance.SchedulePrefix))
            {
                form.Field(m => m.ScanedScheduleId).PrefixTrigger(Settings.Instance.SchedulePrefix).SetKeyboardDisabled(Settings.Instance.DisableKeyboardInput).Hidden();
            }

            AddPrefixFields(model, form);
            return form;
        }

        private string GetReturnUrl(TaskList model, string actionName)
        {
            // ReturnUrl and ChoosedUrl are passed as route values so the filter screen can return
            // to the list with the same context.
            return _controller.UrlHelper.Action(actionName, "Task", new { model.ReturnUrl, model.ChoosedUrl });
        }

        /// <summary>
        /// This runs two passes. The first adds a title segment for each prefix field that has a
        /// value. The second emits hidden inputs for every prefix field, including empty ones.
        /// </summary>
        private static void AddPrefixFields(TaskList model, Form<TaskList> form)
        {
            // Tytuł dla każdego przedrostka (jeśli z jakiegoś powodu jest mniej niż 2 - ale chyba nie będzie)
            foreach (var pr in model.PrefixFields.Where(pr => pr.HasValue))
            {
                form.Title += string.Format(TitleFormat, pr.Header + ":", pr.Value);
            }
            // Pola dla każdego przedrostka
            for (int i = 0; i < model.PrefixFields.Count; i++)
            {
                var prefixField = model.PrefixFields[i];
                // A for loop shares one variable i across all iterations. Copying it gives each
                // lambda below its own index. Without the copy, every expression would refer to
                // the same i.
                var localIdx = i;
                // The explicit indexed names (for i = 1, "PrefixFields[1].Value") follow MVC's
                // list binding convention, so the posted values rebuild PrefixFields on the
                // server. Only Value gets the prefix trigger. Binding, Prefix and Header are only
                // carried back.
                form.Field(m => m.PrefixFields[localIdx].Value).PrefixTrigger(prefixField.Prefix).SetKeyboardDisabled(Settings.Instance.DisableKeyboardInput).Hidden().SetName($"PrefixFields[{localIdx}].Value");
                form.Field(m => m.PrefixFields[localIdx].Binding).SetKeyboardDisabled(Settings.Instance.DisableKeyboardInput).Hidden().SetName($"PrefixFields[{localIdx}].Binding");
                form.Field(m => m.PrefixFields[localIdx].Prefix).SetKeyboardDisabled(Settings.Instance.DisableKeyboardInput).Hidden().SetName($"PrefixFields[{localIdx}].Prefix");
                form.Field(m => m.PrefixFields[localIdx].Header).SetKeyboardDisabled(Settings.Instance.DisableKeyboardInput).Hidden().SetName($"PrefixFields[{localIdx}].Header");
            }
        }

        /// <summary>
        /// Filters supplies the back button and return URL. The table shows Id (width 10), Kod
        /// (width 35) and Nazwa.
        /// </summary>
        public Form<TaskList> WorkCenter(TaskList model)
        {
            Form<TaskList> form = Filters(model);
            form.SetTitle("Wybór stanowiska");
            form.Info = "Wybierz stanowisko";

            form.Field(m => m.WorkCenterId)
                .AvailableValues(m => m.WorkCenters,
                    new TableBuilder<WorkCenter>(m => m.Id, new Column<WorkCenter>(l => l.Id, "Id", String.Empty) { Width = 10 },
                        new Column<WorkCenter>(l => l.Shortcut, "Kod", String.Empty) { Width = 35 },
                        new Column<WorkCenter>(m => m.Name, "Nazwa", String.Empty))
                    { SelectedValue = () => model.WorkCenterId });
            
            // The Clear button posts the Clear option, which lets the user drop the work-center
            // filter.
            form.Button("Wyczyść filtr", "Clear");

            return form;
        }

        public Form<TaskList> Machine(TaskList model)
        {
            Form<TaskList> form = Filters(model);
            form.Info = "Wybierz maszynę";
            // When a work center is set, the title reads "Wybór maszyny ST:" plus its shortcut.
            // Otherwise the shortcut is null, which string.Format renders as empty.
            form.Title = string.Format(TitleFormat, "Wybór maszyny " + (model.WorkCenter != null ? "ST:" : string.Empty), model.WorkCenter?.Shortcut);

            // The options come from Machnines and are laid out like the work-center table.
            form.Field(m => m.MachineId)
                .AvailableValues(m => m.Machnines,
                    new TableBuilder<Machine>(m => m.Id, new Column<Machine>(l => l.Id, "Id", String.Empty) { Width = 10 },
                        new Column<Machine>(l => l.Shortcut, "Kod", String.Empty) { Width = 35 },
                        new Column<Machine>(m => m.Name, "Nazwa", String.Empty))
                    { SelectedValue = () => model.MachineId });
            form.Button("Wyczyść filtr", "Clear");

            return form;
        }

        /// <summary>
        /// Every form in this class goes through here, so all of them carry the Task module
        /// description.
        /// </summary>
        private Form<T> GetForm<T>(T model) where T : class
        {
            var form = _controller.GetForm(model);
            form.Module = Modules.Task.GetDescription();
            return form;
        }

        /// <summary>
        /// This is shared by the filter pickers. Going back leads to Task Index with the same
        /// ReturnUrl and ChoosedUrl, so the list keeps its outer navigation.
        /// </summary>
        private Form<TaskList> Filters(TaskList model)
        {
            Form<TaskList> form = GetForm(model);

            form.PrevButton = "Powrót";
            form.ReturnUrl = _controller.UrlHelper.Action("Index", "Task", new { model.ReturnUrl, model.ChoosedUrl });
            return form;
        }

        public Form<AllocateLot> AllocateLot(AllocateLot model)
        {
            var form = GetForm(model);
            // The title shows the component shortcut and the component's OrderQty as the required
            // amount.
            form.Title = string.Format(TitleFormat, "Dostawy dla: ", model.BomLine.Component.Shortcut) +
                         string.Format(TitleFormat, "wymagana: ", model.BomLine.Component.OrderQty);

            // These hidden fields carry the schedule, the parent model, the BOM line, the return
            // URL and PlanQty back on post.
            form.Field(m => m.ScheduleId).Hidden();
            form.Field(m => m.ParentModel).Hidden();
            form.Field(m => m.BomLineId).Hidden();
            form.Field(m => m.ReturnUrl).Hidden();
            form.Field(m => m.PlanQty).Hidden();

            if (model.Lots.Any())
            {
                // The Allocate column is the editable one (flag true) and is summed, so the total
                // entered can be compared with the summed Available. Id, BomLineId and Available
                // also travel as hidden columns. The table posts under the name "Lots".
                form.Field(m => m.CurrentLotId)
                    .AvailableValues(m => m.Lots,
                        new TableBuilder<LotEx>(l => l.Id, new Column<LotEx>(l => l.Allocate, "Alokuj ilość", String.Empty, ColumnSummary.Sum, true),
                            new Column<LotEx>(l => l.Available, "Dostępna", String.Empty, ColumnSummary.Sum),
                            new Column<LotEx>(l => l.Data.ToShortDateString(), "Data", String.Empty),
                            new Column<LotEx>(l => l.Shortcut, "Dostawa", String.Empty),
                            new Column<LotEx>(l => l.Quantity, "Pierwotna", String.Empty),
                            new HiddenColumn<LotEx>(l => l.Id), new HiddenColumn<LotEx>(l => l.BomLineId), new HiddenColumn<LotEx>(l => l.Available))
                        { HtmlClass = "smallNorm" }, m => "Lots");

                form.OptionsButton("Alokuj", "AllocateLot");
            }
            else
            {
                // With no lots, no table or Alokuj button is added. The form is still returned,
                // with this error shown.
                _controller.AddError("Brak dostępnych dostaw dla " + model.BomLine.Component.Shortcut + ".");
            }

            form.PrevButton = "Wskaż";//return back
            // The Next button text is cleared. When lots exist, the Alokuj options button added
            // above is the way to submit.
            form.NextButton = string.Empty;

            return form;
        }

        public Form<TaskList> Details(TaskList model)
        {
            Form<TaskList> form = GetForm(model);
			form.Info = "Wybierz czynność";
			form.SetTitle("Szczegóły");
            
            // Going back from details always opens the unfiltered Task Index, without the list's
            // ReturnUrl.
            form.ReturnUrl = _controller.UrlHelper.Action("Index", "Task");
			form.Field(m => m.ScheduleId).Hidden();
            form.NextButton = "";

            foreach (var field in TaskList.DetailFields)
            {
                // Each detail value is computed by wrapping model.Schedule in a new Line and
                // invoking that field's property delegate. These fields are read-only and DontSend
                // keeps them out of the post.
                form.Field(m => field.Property.Invoke(new Line(m.Schedule))).WithLabel(field.Header).DontSend().ReadOnly().WithClass("success message");
            }

            // Every IsVisible call below writes into this one Result. Where is lazy, so the checks
            // run only while the foreach enumerates. That is why res is examined after the loop,
            // not before it.
            var res = new Result();
            // Activities
            var actions = TaskList.Actions.Where(act => act.IsVisible(model.Schedule, res));
            foreach (var action in actions)
            {
                var args = new RouteValueDictionary();
                // ScheduleId is set first. An action parameter with the same name would overwrite
                // it, because the indexer replaces existing keys.
                args["ScheduleId"] = model.ScheduleId;
                foreach (var parameter in action.Parameters)
                {
                    args[parameter.Name] = parameter.Value;
                }
                form.ActionButton(action.Header, _controller.UrlHelper.Action(action.Binding, "Task", args));
            }

            // The messages from all the hidden or failed actions are shown together as a single
            // error.
            if (res.Fail)
            {
                _controller.AddError(res.ToString());
            }

            return form;
        }

        public Form<Move> Move(Move model)
        {
            // The title is the header of the action bound to "Move". If no such action exists, ?.
            // yields a null title.
            var form = ActionForm(model, TaskList.Actions.FirstOrDefault(ac => ac.Binding == "Move")?.Header);
            // PlanQty is set up before the branches, so it appears even when the order is closed
            // or has no BOM lines.
            var planQty = form.Field(m => m.PlanQty).WithSubmit();

            // Only one of three states applies: a closed order, a process without BOM lines, or
            // the editable form.
            if (model.IsClosed)
            {
                _controller.AddError("Zlecenie zostało zamknięte.");
            }
            else if (!model.BomLines.Any())
            {
                _controller.AddError("Proces " + model.RoutingLine.Shortcut + " nie zawiera podrzędnych materiałów w technologii.");
            }
            else
            {
                // When EditPlanQty is false, the quantity is locked with a Zmień button, and the
                // BOM table and allocation options are shown. In edit mode only the quantity and
                // Description remain.
                if (!model.EditPlanQty)
                {
                    // Tryb przenoszenia z dostaw FIFO
                    planQty.ReadOnly();
                    planQty.WithButton("Zmień");

                    form.Field(m => m.BomLineId)
                        .AvailableValues(m => m.BomLines,
                            new TableBuilder<MoveBomLine>(bl => bl.Id, new Column<MoveBomLine>(bl => bl.Component.Shortcut, "Indeks", String.Empty),
                                    new Column<MoveBomLine>(bl => bl.Component.Name, "Nazwa", String.Empty) { Row = 1, ColSpan = 6 },
                                    new Column<MoveBomLine>(bl => bl.Component.OrderQty, "Ilość", String.Empty),
                                    new Column<MoveBomLine>(bl => bl.WorkOutputStockQty, "Stan mag. źród.", String.Empty),
                                    new Column<MoveBomLine>(bl => bl.WorkInputStockQty, "Stan PWT", String.Empty),
                                    new Column<MoveBomLine>(bl => bl.Component.Um, "Jm", String.Empty),
                                    new Column<MoveBomLine>(bl => bl.Qty, "Przenieś", String.Empty))
                                {
                                    // RowClass adds "state " plus each line's State, so rows are
                                    // styled by their state.
                                    HtmlClass = "smallNorm",
                                    RowClass = bl => "state " + bl.State,
                                    SelectedValue = () => model.BomLineId
                                }).RenderIf(m => m.BomLines.Any());

                    form.OptionsButton("Wskaż dostawy", "Allocate");
                    form.OptionsButton("Wg FIFO", "Fifo");
                }

                form.Field(m => m.Description).Hidden();
            }

            // The label is evaluated against the model. For example, with line quantities 0 and 2
            // the button reads "Przenieś", and with all zeros it gets an empty label.
            form.GetNextButton(m => m.BomLines.Any(bl => bl.Qty > 0) ? "Przenieś" : "");
            return form;
        }

		public Form<Logistyka.Web.Models.WorkInProgress.Return> Return(Logistyka.Web.Models.WorkInProgress.Return model)
		{
			// This follows the same pattern as Move. The gate here is LinkedLots rather than
			// BomLines, and the table has no source-stock column.
			var form = ActionForm(model, TaskList.Actions.FirstOrDefault(ac => ac.Binding == "Return")?.Header);
			var productQty = form.Field(m => m.ProductQty).WithSubmit();
		    
            if (model.IsClosed)
            {
                _controller.AddError("Zwrotu nie można dokonać do zamkniętego zlecenia.");
            }
            else if (!model.LinkedLots.Any())
            {
                _controller.AddError("Brak dostępnych dostaw do zwrotu dla podrzędnych materiałów procesu '" + model.RoutingLine.Shortcut + "' na magazynie Pwt.");
            }
            else
            {
                if (!model.EditPlanQty)
                {
                    // Tryb przenoszenia z dostaw FIFO
                    productQty.ReadOnly();
                    productQty.WithButton("Zmień");

                    form.Field(m => m.BomLineId)
                        .AvailableValues(m => m.BomLines,
                            new TableBuilder<MoveBomLine>(bl => bl.Id, new Column<MoveBomLine>(bl => bl.Component.Shortcut, "Indeks", String.Empty),
                                    new Column<MoveBomLine>(bl => bl.Component.Name, "Nazwa", String.Empty) { Row = 1, ColSpan = 6 },
                                    new Column<MoveBomLine>(bl => bl.Component.OrderQty, "Ilość wg produktu", String.Empty),
                                    new Column<MoveBomLine>(bl => bl.WorkInputStockQty, "Stan PWT", String.Empty),
                                    new Column<MoveBomLine>(bl => bl.Component.Um, "Jm", String.Empty),
                                    new Column<MoveBomLine>(bl => bl.Qty, "Zwróć", String.Empty))
                                {
                                    HtmlClass = "smallNorm",
                                    RowClass = bl => "state " + bl.State,
                                    SelectedValue = () => model.BomLineId
                                }).RenderIf(m => m.BomLines.Any());

                    form.OptionsButton("Wskaż dostawy", "Allocate");
                    form.OptionsButton("Wg FIFO", "Fifo");
                }

                form.Field(m => m.Description).Hidden();
            }
            
            // The confirm label depends on linked lots existing, not on any line quantity.
            form.GetNextButton(m => m.LinkedLots.Any() ? "Potwierdź" : "");
            return form;
		}

        public Form<Issue> Issue(Issue model)
        {
			var form = ActionForm(model, TaskList.Actions.FirstOrDefault(ac => ac.Binding == "Issue")?.Header);
            // The label is set before the state checks. It reads "Potwierdź" only while ToIssueQty
            // is positive.
            form.GetNextButton(m => m.ToIssueQty > 0 ? "Potwierdź" : "");
            if (model.IsClosed)
            {
                _controller.AddError("Zlecenie zostało zamknięte.");
            }
            else if (model.OutputLine == null)
            {
                _controller.AddError("Nie znaleziono produktu w technologii.");
            }
            else
            {
                // IssueQty is display only, with a Lista button, and is not posted.
                form.Field(m => m.IssueQty).ReadOnly().DontSend().WithButton("Lista");
                // A null result means no error. For example, 0 or -1 fails, and 0.5 passes.
                form.Field(m => m.ToIssueQty).WithValidate(m => m.ToIssueQty <= 0 ? new Result().AddError("Ilość musi być większa od zera") : null);
                // The lot items are rendered only when there are some, and ValidateLots checks
                // them.
                form.Field(m => m.LotItems).RenderIf(m => m.LotItems.Any()).WithValidate(m => m.ValidateLots());

                // UKRYTE POLA
                form.Field(m => m.InputStoreShortcut).Hidden();
                form.Field(m => m.InputDescription).Hidden();
                form.Field(m => m.OutputDescription).Hidden();
            }

            return form;
        }

		/// <summary>
		/// The constraint limits this header to WorkInProgress models. It hides ScheduleId, shows
		/// the order and product shortcuts read-only, and points back to Details for the same
		/// schedule.
		/// </summary>
		Form<T> ActionForm<T>(T model, string title) where T : Lorvirix.Manufacture.Location.WorkInProgress.Models.WorkInProgress
		{
			var form = GetForm(model);
			form.SetTitle(title);
	        form.Field(m => m.ScheduleId).Hidden();
	        form.Field(m => m.WorkOrder.Shortcut).WithLabel("Zlecenie").ReadOnly().DontSend();
			form.Field(m => m.WorkOrderLine.Item.Shortcut).WithLabel("Produkt").ReadOnly().DontSend();
			form.ReturnUrl = _controller.UrlHelper.Action("Details", "Task", new { scheduleId = model.ScheduleId });
			return form;
		}

		public Form<Close> Close(Close model)
        {
			var form = ActionForm(model, TaskList.Actions.FirstOrDefault(ac => ac.Binding == "Close")?.Header);
            if (model.IsClosed)
            {
                _controller.AddError("Zlecenie zostało zamknięte.");
            }
            else
            {
                // The field's value is computed text rather than a property. For example, 3 linked
                // lots show "3 Lista:", and none show "Brak". It is named "Lots" and carries the
                // closing validation.
                form.Field(m => m.LinkedLots.Any() ? $"{m.LinkedLots.Count} Lista:" : "Brak")
                    .WithLabel("Dostawy").ReadOnly().SetName("Lots")
                    .WithValidate(m =>
                    {
                        var res = new Result();

                        // An order with unsettled positions only warns, so closing can still go
                        // ahead.
                        if (!m.IsCompleted)
                            res.AddWarning("Zlecenie posiada nierozliczone pozycje. ");
                        // CloseExcessIssue decides how overuse is handled. Optional lists the
                        // excess components as a warning, Required lists them as a blocking error,
                        // and any other value adds nothing.
                        switch (Settings.Instance.CloseExcessIssue)
                        {
                            case ChoiceOption.Optional:
                                if (m.ExcessLines.Any())
                                    res.AddWarning("Zużywasz ilość większą, niż dopuszcza technologia dla składników: " + string.Join(", ", m.ExcessLines.Select(el => el.Shortcut)));
                                break;
                            case ChoiceOption.Required:
                                if (m.ExcessLines.Any())
                                    res.AddError("Nie można pobrać więcej, niż dopuszcza technologia dla składników: " + string.Join(", ", m.ExcessLines.Select(el => el.Shortcut)));
                                break;
                        }

                        return res;
                    });

                // TABELA Z NIERANDEROWANYMI DOSTAWAMI
                if (model.LinkedLots.Any())
                {
                    // This table is read-only and posts under "LinkedLots". It sums Available, and
                    // its column widths add up to 100.
                    form.Field(m => m.FakeIdField)
                        .AvailableValues(m => m.LinkedLots,
                            new TableBuilder<LotEx>(l => l.Id,
                                    new Column<LotEx>(l => l.Article.Shortcut, "Kod", String.Empty) { Width = 15 },
                                    new Column<LotEx>(l => l.Article.Name, "Nazwa", String.Empty) { Width = 45 },
                                    new Column<LotEx>(l => l.Shortcut, "Dostawa", String.Empty) { Width = 30 },
                                    new Column<LotEx>(l => l.Available, "Dostępna", String.Empty, ColumnSummary.Sum) { Width = 10 },
                                    new HiddenColumn<LotEx>(l => l.Id), new HiddenColumn<LotEx>(l => l.BomLineId), new HiddenColumn<LotEx>(l => l.Available))
                                { HtmlClass = "smallNorm", IsReadOnly = true }, m => "LinkedLots");
                }

                // UKRYTE POLA
                form.Field(m => m.OutputDescription).Hidden();
            }

			// This is set unconditionally, so the confirm button shows even on an already closed
			// order.
			form.NextButton = "Potwierdź";
	        return form;
        }

		public Form<Usage> Usage(Usage model)
		{
			// This is shaped like Move without a plan quantity. The table settles quantities from
			// the PWT stock, and the Next label requires some positive Qty.
			var form = ActionForm(model, TaskList.Actions.FirstOrDefault(ac => ac.Binding == "Usage")?.Header);
			if (model.IsClosed)
			{
				_controller.AddError("Zlecenie zostało zamknięte.");
			}
			else if (!model.BomLines.Any())
			{
				_controller.AddError("Proces " + model.RoutingLine.Shortcut + " nie zawiera podrzędnych materiałów w technologii.");
			}
			else
			{
				// The process shortcut is shown read-only and is not posted.
				form.Field(m => m.Schedule.RoutingLine.Shortcut).WithLabel("Proces").ReadOnly().DontSend();
					form.Field(m => m.BomLineId)
					.AvailableValues(m => m.BomLines,
						new TableBuilder<UsageBomLine>(bl => bl.Id, new Column<UsageBomLine>(bl => bl.Component.Shortcut, "Indeks", String.Empty),
								new Column<UsageBomLine>(bl => bl.Component.Name, "Nazwa", String.Empty) { Row = 1, ColSpan = 6 },
								new Column<UsageBomLine>(bl => bl.WorkInputStockQty, "Stan PWT", String.Empty),
								new Column<UsageBomLine>(bl => bl.Component.Um, "Jm", String.Empty),
								new Column<UsageBomLine>(bl => bl.Qty, "Rozlicz", String.Empty))
							{
								HtmlClass = "smallNorm",
								RowClass = bl => "state " + bl.State,
								SelectedValue = () => model.BomLineId
							}).RenderIf(m => m.BomLines.Any());

				form.OptionsButton("Wskaż dostawy", "Allocate");
				form.OptionsButton("Wg FIFO", "Fifo");
			}

			form.GetNextButton(m => m.BomLines.Any(bl => bl.Qty > 0) ? "Potwierdź" : "");
			return form;
		}

        public Form<Issue> LotList(Issue model)
        {
			// This reuses the action header, but the back button returns to the Issue form of the
			// same schedule instead of Details.
			var form = ActionForm(model, "Przyjęte partie");
			form.NextButton = "";
			form.PrevButton = "Powrót";
			form.ReturnUrl = _controller.UrlHelper.Action("Issue", "Task", new { scheduleId = model.ScheduleId });
			
            if (model.Issues.Any())
            {
                // The issue list is read-only, posts under "Issues", and sums IssueQty in its
                // footer.
                form.Field(m => m.FakeIdField)
                    .AvailableValues(m => m.Issues,
                        new TableBuilder<WorkOrderIssue>(l => l.Id, 
                            new Column<WorkOrderIssue>(l => l.Lot, "Partia", String.Empty),
                            new Column<WorkOrderIssue>(l => l.IssueQty, "Ilość", String.Empty) { Summary = ColumnSummary.Sum})
                        { HtmlClass = "smallNorm", IsReadOnly = true }, m => "Issues");
            }
            else
            {
                // With no issues, an info message replaces the table, and the form has no Next
                // button.
                form.Info = "Nie utworzono jeszcze rozliczeń dla procesu " + model.RoutingLine.Shortcut + ".";
            }

            return form;
        }
    }
}
