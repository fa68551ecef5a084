/*
 * Runs a multi-step time registration wizard in which the user picks employees or a staff crew,
 * scans an operation code, optionally picks a machine, and then starts or finishes work with
 * scraps, events and per-employee times. State passes between steps in three ways: the posted
 * TimeSheetData model, route values such as the comma-separated employee ids built by ToCsv, and
 * TempData["Model"] across redirects. Most actions build one step of TimeRegistrationForm and
 * render the shared "Register" view. Posts clear ModelState, validate through form.Validate() and
 * redirect to the next step. Only the Register post writes data, through model.Save inside a
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Worm;
using Logistyka.Web.Models;
using Logistyka.Web.ViewModel;
using Lorvirix.Manufacture.Business;
using Logistyka.Web.Extensions;
using System.Transactions;
using System.Web.UI;
using System.Text.RegularExpressions;
using Hydra.Core;
using Newtonsoft.Json;
using Lorvirix.Manufacture.Location;

namespace Logistyka.Web.Controllers
{
    [AuthorizeAccess]
	public class TimeRegistrationController : SessionController
	{

		/// <summary>
		/// Entry step: id is the employee id list that the redirects build with ToCsv, and
		/// scheduleId or machineId preselect the work when the wizard is started from a schedule.
		/// </summary>
		public ActionResult AddEmployee(string id, string employeeFilter, int? scheduleId = null, int? machineId = null, string returnUrl = null)
		{
			// An empty id starts with no employees selected.
			var model = string.IsNullOrEmpty(id) ? new TimeSheetData()
						: new TimeSheetData(id.ToInts());
			model.EmployeeFilter = employeeFilter;
			if (returnUrl != null)
			{
				model.EnterUrl = returnUrl;
			}
			if (scheduleId != null)
			{
				model.ScheduleId = scheduleId.Value;
			}
			if (machineId != null)
			{
				model.MachineId = machineId.Value;
			}
			return View("Register", new TimeRegistrationForm(this).Employee(model));
		}

		[HttpPost]
		public ActionResult AddEmployee(TimeSheetData model, string remove, string submitBtn)
		{
			return AddEmployeePost(model, remove, submitBtn, null);
		}

		/// <summary>
		/// "Zapisz" always redirects onward. "Dalej" redirects when a staff crew exists, otherwise
		/// it turns the ticked available employees into EmployeeIds. Anything not redirected falls
		/// through to removal, validation and resolving the entered employee.
		/// </summary>
		public ActionResult AddEmployeePost(TimeSheetData model, string remove, string submitBtn, string returnUrl)
		{
			if (returnUrl != null)
			{
				model.EnterUrl = returnUrl;
			}
			// Cleared so the view shows the values this action changes rather than the posted
			// ones, and so that IsValid below reflects only errors added in this request.
			ModelState.Clear();
			if (submitBtn != null)
			{
				switch (submitBtn)
				{
					case "Zapisz":
						{
							return RedirectToSelectAction(model);
						}
					case "Dalej":
						{
							if (model.HasStaff)
							{
								return RedirectToSelectAction(model);
							}
							else if (model
								.AvaliableEmployees
								.Where(av => av.Selected && av.Id.HasValue)
								.ToArray().Any())
							{
								// The ticked list replaces any ids collected earlier rather than
								// adding to them.
								model.EmployeeIds.Clear();
								foreach (var av in model
								.AvaliableEmployees
								.Where(av => av.Selected && av.Id.HasValue))
								{
									model.EmployeeIds.Add(av.Id.Value);
								}
							}

							// Neither an id nor a code was entered, so nothing is resolved here.
							// Either the wizard moves on with the employees already gathered, or
							// the "no employees added" error is added.
							if (model.CurrentEmployeeId == null
							&& string.IsNullOrEmpty(model.EmployeeCode))
							{
								if (model.Employees.Any()) { return RedirectToSelectAction(model); }
								else AddError("Nie dodano pracowników");
							}

							break;
						}

				}

			}
			var form = new TimeRegistrationForm(this)
				.Employee(model);

			// The remove value is an employee name. Only the first employee with that name is
			// removed, and with a staff crew the change is persisted at once through SaveStaff.
			if (!string.IsNullOrEmpty(remove))
			{
				var empId = model.Employees
					.FirstOrDefault(e => e.EmployeeName == remove)?.Id;
				if (empId.HasValue)
				{
					model.EmployeeIds.Remove(empId.Value);
					if (model.HasStaff)
					{
						model.SaveStaff();
					}
				}
				model.AvaliableEmployees = null;
				return View("Register", new TimeRegistrationForm(this)
					.Employee(model));
			}
			// False after "Dalej" with no employees, because AddError above was the only thing
			// that could have filled the cleared ModelState.
			if (!ModelState.IsValid)
			{
				return View("Register", form);
			}

			var res = form.Validate();
			if (res.Fail)
			{
				AddErrors(res);
				return View("Register", form);
			}

			var result = new Result();

			Employee employee;
			// The employee comes from the selected id, or else is looked up by the typed code,
			// which then becomes the current id.
			if (model.CurrentEmployeeId.HasValue)
			{
				employee = model.CurrentEmployeeId.Value.Get<Employee>();
			}
			else
			{
				employee = model.EmployeeCode.GetEmployee(result);
				model.CurrentEmployeeId = employee.Id;
			}

			// Unfinished sheets count only in sheet mode and unfinished labors only in labor mode.
			var isSheetsUnfinished = Settings.Instance.IsRcpSheetMode && employee.UnfinishedSheets().Any();
			var isLaborsUnfinished = Settings.Instance.IsRcpLaborMode && employee.UnfinishedLabors().Any();


			// Resuming unfinished work is offered only for the first employee of an empty list. If
			// concurrent operations are allowed and there is something to choose from, the user
			// picks on ChooseOperation. Otherwise an unfinished sheet is resumed before an
			// unfinished labor.
			if (model.EmployeeIds.Count == 0&&string.IsNullOrEmpty(remove))
			{
				var empId = employee.Id;

				if (isSheetsUnfinished || isLaborsUnfinished)
				{
					if (Settings.AllowConcurrentOperations.HasFlag(Operations.MultipleRoutingProcesses)
						|| Settings.AllowConcurrentOperations.HasFlag(Operations.MultipleProcesses))
					{
						var opModel = new ChooseModel(empId);
						if (opModel.Items.Any())
						{
							TempData["Operations"] = opModel;
							return RedirectToAction(ActionName.ChooseOperation.ToString(), new { id = empId });
						}
					}

					EmployeeLabor labor = null;
					if (Settings.Instance.IsRcpLaborMode) labor = employee.UnfinishedLabors().Get();

					EmployeeTimeSheet sheet = null;
					if (Settings.Instance.IsRcpSheetMode) sheet = employee.UnfinishedSheets().Get();

					// The machine is carried over only when machine choice is enabled, and the
					// sheet's machine takes precedence over the labor's.
					int? machineId = default;
					if (Settings.Instance.AllowChooseMachine)
					{
						if (sheet != null) { machineId = sheet.MachineId; }
						else if (labor != null) { machineId = labor.MachineId; }
					}
					if (sheet != null)
					{
						return RedirectToAction("Register", new { id = empId, processId = sheet.ProcessId, laborId = sheet.Id, machineId, returnUrl });
					}
					else if (labor != null)
					{
						return RedirectToAction("Register", new { id = empId, routingLineId = labor.RoutingLineId, laborId = labor.Id, machineId, scheduleId = labor.WorkOrderLabor.ScheduleId, returnUrl });
					}
				}
			}

			// Blocks a new registration when the matching concurrency flag is off. Example: with
			// MultipleProcesses not set and one unfinished sheet, the second clause is true and
			// the form is shown again with the error.
			if ((Settings.AllowConcurrentOperations & Operations.MultipleRoutingProcesses) == 0 && isLaborsUnfinished
				|| (Settings.AllowConcurrentOperations & Operations.MultipleProcesses) == 0 && isSheetsUnfinished)
			{
				AddError($"Użytkownik {employee} nie może zarejestować kolejnej czynności przed zakończeniem poprzedniej");


				return View("Register", form);
			}


			// In single-employee mode the list holds only the current employee.
			if (Settings.Instance.SingleEmployee && form.Model.EmployeeIds.Any())
			{
				form.Model.EmployeeIds.Clear();
			}
			// CurrentEmployeeId has a value here, from the selection or from the code lookup
			// above.
			form.Model.EmployeeIds.Add(form.Model.CurrentEmployeeId.Value);

			// These modes go straight to the next step. Otherwise the input fields are cleared so
			// that another employee can be entered on the same form.
			if ((Settings.Instance.SingleEmployee)
				|| (Settings.UseEmployeeAuthentication && model.ScheduleId != null)
				)
			{
				return RedirectToSelectAction(model, returnUrl);
			}
			form.Model.CurrentEmployeeId = null;
			form.Model.EmployeeCode = null;

			return View("Register", form);

		}

		/// <summary>
		/// A real schedule id skips operation selection and goes to Register with the schedule and
		/// machine. Every other case goes to SelectAction with just the employee ids. returnUrl is
		/// forwarded only on the schedule path.
		/// </summary>
		private ActionResult RedirectToSelectAction(TimeSheetData model, string returnUrl = null)
		{
			if (model.ScheduleId != DbObject.ZeroId && model.ScheduleId != DbObject.NullId)
			{
				return RedirectToAction(ActionName.Register.ToString(), new { id = model.EmployeeIds.ToCsv(), scheduleId = model.ScheduleId, machineId = model.MachineId, returnUrl });
			}
			return RedirectToAction(ActionName.SelectAction.ToString(), new { id = model.EmployeeIds.ToCsv() });
		}
		public ActionResult SelectAction(string id)
		{
			return View("Register", new TimeRegistrationForm(this).Action(new TimeSheetData(id.ToInts())));
		}
		[HttpPost]
		public ActionResult SelectAction(TimeSheetData model, string scanedCode)
		{
			if (GetIds(scanedCode, out int processId, out int routingLineId))
			{
				var res = new TimeRegistrationForm(this).Action(model).Validate();
				if (res.Succeed)
				{
					var process = Lorvirix.Manufacture.Business.Process.Get(processId);
					var line = RoutingLine.Get(routingLineId);
					if (process != null)
					{
						var empSheet = model.Employees.First().UnfinishedSheets().Where(s => s.ProcessId == processId).Get();
						if (empSheet != null)
						{
							return RedirectToAction(ActionName.Register.ToString(), new { id = model.EmployeeIds.ToCsv(), processId, laborId = empSheet.Id, machineId = empSheet.MachineId });
						}
						else
						{
							return RedirectToAction(Settings.Instance.AllowChooseMachine ? ActionName.Machine.ToString() : ActionName.Register.ToString(), new { id = model.EmployeeIds.ToCsv(), processId });
						}
					}
					else if (line != null)
					{
						var empLabor = model.Employees.First().UnfinishedLabors().Where(s => s.RoutingLineId == routingLineId).Get();

						// When one process can run on many machines, the existing labor is not
						// reused here; Machine chooses it per machine.
						if (empLabor != null && !Settings.Instance.RegisterProcessToManyMachines)
						{
							return RedirectToAction(ActionName.Register.ToString(), new { id = model.EmployeeIds.ToCsv(), routingLineId, laborId = empLabor.Id, machineId = empLabor.MachineId });
						}
						else
						{
							return RedirectToAction(Settings.Instance.AllowChooseMachine ? ActionName.Machine.ToString() : ActionName.Register.ToString(), new { id = model.EmployeeIds.ToCsv(), routingLineId });
						}
					}
				}
				else
				{
					AddError(res.ToString());
				}
				// A code that parses but leads to no redirect gets this message and then also the
				// "wrong code" message below.
				AddError("Brak czynności: " + scanedCode);
			}
			AddError("Zły kod: " + scanedCode);
			return View("Register", new TimeRegistrationForm(this).Action(model));
		}

		public ActionResult Machine(string id, int? laborId = null, int? routingLineId = null, int? processId = null, int? scheduleId = null, string returnUrl = null)
		{
			var model = GetModel(id, laborId, routingLineId, processId, scheduleId);
			return View("Register", new TimeRegistrationForm(this).Machine(model, returnUrl));
		}

		[HttpPost]
		public ActionResult Machine(TimeSheetData model, string returnUrl)
		{
			ModelState.Clear();

			if (model.SelectedMachineId != null)
			{
				model.MachineId = model.SelectedMachineId.Value;
			}

			var form = new TimeRegistrationForm(this).Machine(model, returnUrl);
			var res = form.Validate();


			if (res.ErrorsAndWarnings.Any())
			{
				if (res.Fail)
				{
					AddErrors(res);
				}
				else
				{
					TempData["Warn"] = string.Join(", ", res.Warnings);
				}
			}
			if (res.Fail)
			{
				return View("Register", form);
			}

			// Resumes an unfinished labor only when both the routing line and the machine match
			// the ones chosen.
			if (Settings.Instance.RegisterProcessToManyMachines)
			{
				EmployeeLabor employeeLabor = model.Employees.First().UnfinishedLabors().
					Where(s => s.RoutingLineId == model.RoutingLineId&&s.MachineId==model.MachineId).Get();

				if (employeeLabor != null)
				{
					return RedirectToAction(ActionName.Register.ToString(), new { id = model.EmployeeIds.ToCsv(), routingLineId = model.RoutingLineId, laborId = employeeLabor.Id, machineId = employeeLabor.MachineId, scheduleId=model.ScheduleId});
				}
			}
			
			// Register reads this model from TempData through GetModel. Its returnUrl is EnterUrl
			// for scheduled work, or otherwise a link back to this Machine step with the same
			// selection.
			TempData["Model"] = model;
			return RedirectToAction("Register", new
			{
				returnUrl = model.ScheduleId.HasValue ? model.EnterUrl : UrlHelper.Action(ActionName.Machine.ToString(), new { id = model.EmployeeIds.ToCsv(), routingLineId = model.RoutingLineId, processId = model.ProcessId, scheduleId = model.ScheduleId })
			});
		}

		/// <summary>
		/// A model stashed in TempData by the previous request wins, and the route values are then
		/// ignored. TempData is read here, so it is not available to later requests. SetFeatures
		/// runs in both cases.
		/// </summary>
		private TimeSheetData GetModel(string id, int? laborId, int? routingLineId, int? processId, int? scheduleId, int? machineId = null)
		{
			var model = TempData["Model"] as TimeSheetData;
			if (model == null)
			{
				var empIds = id.ToInts();
				// With a schedule, routingLineId and processId are not passed, and machineId is
				// set afterward.
				model = scheduleId == null
				? new TimeSheetData(empIds, laborId, routingLineId, processId, machineId)
				: new TimeSheetData(empIds, scheduleId.Value, laborId) { MachineId = machineId };

			}
			model.SetFeatures();
			return model;
		}


		public ActionResult Register(string id, int? laborId = null, int? routingLineId = null, int? processId = null, int? scheduleId = null, int? machineId = null, string returnUrl = null)
		{
			var model = GetModel(id, laborId, routingLineId, processId, scheduleId, machineId);
			return View(ActionName.Register.ToString(), new TimeRegistrationForm(this).Register(model, returnUrl));
		}

		/// <summary>
		/// Relies on the model that the Register post stored in TempData before redirecting here.
		/// </summary>
		public ActionResult Scrap()
		{
			var form = new TimeRegistrationForm(this).Scrap((TimeSheetData)TempData["Model"], null);
			return View(ActionName.Register.ToString(), form);
		}
		public ActionResult Event()
		{
			var form = new TimeRegistrationForm(this).Event((TimeSheetData)TempData["Model"], null);
			return View(ActionName.Register.ToString(), form);
		}

		[HttpPost]
		public ActionResult Scrap(TimeSheetData model, string submitBtn, int? removeId, int? addId)
		{
			ModelState.Clear();
			if (removeId != null)
			{
				model.Scraps.Remove(model.Scraps.FirstOrDefault(it => it.Id == removeId.Value));

			}
			if (addId.HasValue)
			{
				var scrap = ScrapReason.Create(addId.Value, model.Um);
				if (scrap.Id != DbObject.ZeroId)
				{
					model.Scraps.Add(scrap);
				}
				else
				{
					AddError($"Nie znaleziono przyczyny braku o Id:{addId}");
				}
			}

			if (submitBtn == "Powrót")
			{
				// Cleared so that a later Register post carrying this model does not add the scrap
				// again and redirect back here.
				model.CurrentScrapId = null;
				TempData["Model"] = model;
				return RedirectToAction(ActionName.Register.ToString());
			}
			var form = new TimeRegistrationForm(this).Scrap(model, null);
			return View(ActionName.Register.ToString(), form);
		}

		[HttpPost]
		public ActionResult Event(TimeSheetData model, string submitBtn, int? removeId, int? addId)
		{
			ModelState.Clear();
			if (removeId != null)
			{
				model.Events.Remove(model.Events.FirstOrDefault(it => it.Id == removeId.Value));

			}
			if (addId.HasValue)
			{
				var evnt = EventReason.Create(addId.Value);
				if (evnt.Id != DbObject.ZeroId)
				{
					model.Events.Add(evnt);
				}
				else
				{
					AddError($"Nie znaleziono przestoju o Id:{addId}");
				}
			}

			if (submitBtn == "Powrót")
			{
				model.CurrentEventId = null;
				TempData["Model"] = model;
				return RedirectToAction(ActionName.Register.ToString());
			}
			var form = new TimeRegistrationForm(this).Event(model, null);
			return View(ActionName.Register.ToString(), form);
		}


		[HttpPost]
		public ActionResult Register(TimeSheetData model, string submitBtn, string lista, string returnUrl)
		{
			ModelState.Clear();

			if (submitBtn == "Nowa")
			{
				return RedirectToStart(model, true);
			}

			model.FixDecimalFeatures();

			if (model.CurrentScrapId != null)
			{
				var scrap = ScrapReason.Create(model.CurrentScrapId.Value, model.Um);
				if (scrap.Id != DbObject.ZeroId)
				{
					model.Scraps.Add(scrap);
				}
				else
				{
					AddError($"Nie znaleziono przyczyny braku o Id:{model.CurrentScrapId.Value}");
				}
				TempData["Model"] = model;
				return RedirectToAction(ActionName.Scrap.ToString());
			}
			else if (model.CurrentEventId != null)
			{
				var ev = EventReason.Create(model.CurrentEventId.Value);
				if (ev.Id != DbObject.ZeroId)
				{
					model.Events.Add(ev);
				}
				else
				{
					AddError($"Nie znaleziono przestoju o Id:{model.CurrentEventId.Value}");
				}
				TempData["Model"] = model;
				return RedirectToAction(ActionName.Event.ToString());
			}
			else if (lista != null)
			{
				switch (lista)
				{
					case "Scraps":
						{
							TempData["Model"] = model;
							return RedirectToAction(ActionName.Scrap.ToString());
						}
					case "Events":
						{
							TempData["Model"] = model;
							return RedirectToAction(ActionName.Event.ToString());
						}
					case "Employees":
						{
							TempData["Model"] = model;
							return RedirectToAction("EmployeeTime");
						}
					case "Machine": {
							var mId=model.MachineId;
							model.MachineId = null;
							TempData["Model"] = model;
							// The machine is cleared so it must be chosen again. The return link
							// brings back the previous machine id in case the choice is abandoned.
							return RedirectToAction(ActionName.Machine.ToString(), new { returnUrl = UrlHelper.Action(ActionName.Register.ToString(), new { scheduleId = model.ScheduleId, machineId = mId, returnUrl}) });
							}
				}

			}

			// Only "Start", "Zakończ" or a set SkipWarning lead to saving. Any other submit just
			// recalculates employee times and shows the form again.
			var first = submitBtn == "Start" || submitBtn == "Zakończ" || model.SkipWarning;
			if (!first)
			{
				model.SetEmployeesTime();


			}
			var form = new TimeRegistrationForm(this).Register(model, returnUrl);

			// Warnings stop here just like errors, so a post passes without validation only when
			// SkipWarning is set.
			if (!model.SkipWarning)
			{
				var res = form.Validate();

				if (res.ErrorsAndWarnings.Any())
				{
					if (res.Fail)
					{
						AddErrors(res);
						return View(ActionName.Register.ToString(), form);
					}
					else
					{
						TempData["Warn"] = string.Join(", ", res.Warnings);
						return View(ActionName.Register.ToString(), form);
					}
				}
			}
			else
			{
				// With SkipWarning set, "Anuluj" shows the form again without saving.
				if (submitBtn == "Anuluj")
				{
					return View(ActionName.Register.ToString(), form);
				}
			}
			if (first)
			{
				var results = new Result();
				// Save runs inside a transaction. Its messages are shown only on success, and any
				// error sends the user back to the form.
				results += HmSystemExtensions.InvokeInTransaction(model.Save);
				AddErrors(results);
				if (results.Succeed)
				{
					TempData["Message"] = string.Join(", ", results.Messages);
				}
				if (!ModelState.IsValid)
				{
					return View(ActionName.Register.ToString(), form);
				}

				if (submitBtn == "Start")
				{
					// After "Start", scheduled work returns to EnterUrl, but only if it is a local
					// URL; otherwise the wizard restarts.
					return model.ScheduleId != null && Url.IsLocalUrl(model.EnterUrl) ? Redirect(model.EnterUrl) : RedirectToStart(model);
				}
				var rForm = new TimeRegistrationForm(this).Result(model);
				// The result page links back to EnterUrl when it is local, and otherwise to the
				// Home index.
				rForm.ReturnUrl = Url.IsLocalUrl(model.EnterUrl) ? model.EnterUrl : Url.Action(ActionName.Index.ToString(), Web.ControllerName.Home.ToString());
				return View(ActionName.Register.ToString(), rForm);
			}
			return View(ActionName.Register.ToString(), form);

		}

		private RedirectResult RedirectToStart(TimeSheetData model, bool isNew = false)
		{
			// A staff crew goes back to operation selection with the same ids. A new registration
			// keeps filter, schedule and machine. A plain restart keeps only the employee filter.
			string url = model.HasStaff? Url.Action(ActionName.SelectAction.ToString(), new { id = model.EmployeeIds.ToCsv() }):
				isNew ? Url.Action(ActionName.AddEmployee.ToString(), new { employeeFilter = model.EmployeeFilter, scheduleId = model.ScheduleId, machineId = model.MachineId }) : Url.Action(ActionName.AddEmployee.ToString(), new { employeeFilter = model.EmployeeFilter });
			return Redirect(url);
		}

		public ActionResult ChooseOperation(int id)
		{
			// Uses the list prepared by AddEmployeePost when it exists, and otherwise rebuilds it
			// from the employee id.
			var model = (ChooseModel) TempData["Operations"] ?? new ChooseModel(id);
			return View(model);
		}

		private static bool GetIds(string code, out int processId, out int routingLineId)
		{
			processId = 0;
			routingLineId = 0;
			// Both groups may be empty, so a match is always found at the start of the string.
			// Example: "P15X" gives Alpha "P" and Numeric "15", and the trailing text is ignored.
			// A code that starts with a space gives two empty groups, and TryParse then fails.
			var regex = new Regex(@"(?<Alpha>[a-zA-Z]*)(?<Numeric>[0-9]*)");
			var match = regex.Match(code ?? string.Empty);
			var alpha = match.Groups["Alpha"].Value;
			var num = match.Groups["Numeric"].Value;
			// The prefix match ignores case and needs the matching mode enabled. If both prefixes
			// are equal, the process reading wins.
			if (alpha.Equals(Settings.Instance.ProcessPrefix, StringComparison.CurrentCultureIgnoreCase) && Settings.Instance.IsRcpSheetMode)
			{
				return int.TryParse(num, out processId);
			}
            else if (alpha.Equals(Settings.Instance.RoutingLinePrefix, StringComparison.CurrentCultureIgnoreCase) && Settings.Instance.IsRcpLaborMode)
            {
                return int.TryParse(num, out routingLineId);
            }
            return false;
		}

		#region Staff
		public ActionResult Staff(string id, string returnUrl=null)
		{
			var model = string.IsNullOrEmpty(id) ? new TimeSheetData()
						: new TimeSheetData(id.ToInts());
			var form = new TimeRegistrationForm(this).Staff(model);
			if(!string.IsNullOrEmpty(returnUrl))
				form.ReturnUrl = returnUrl;
			return View("Register", form);
		}

		[HttpPost]
		public ActionResult Staff(TimeSheetData model, string remove, string submitBtn, string returnUrl=null)
		{
			ModelState.Clear();
			var form = new TimeRegistrationForm(this).Staff(model);
			if(!string.IsNullOrEmpty(returnUrl))
				form.ReturnUrl = returnUrl;
			if (submitBtn != null) {
				switch (submitBtn) {
					case "DidnWork": {
						model.RemoveFromActiveOperation();
						break;
					}
					case "WorkUntillNow": {
						model.FinishActiveOperation();
						break;
					}
					case "WillWorkToEnd": {
						model.HideEmployee();
							break;
						}
					case "StartWorkNow": {
							model.AddToActiveOperation(CommonExtensions.GetDbNow());
							break;
						}
					case "WorkSinceStart": {
							model.AddToActiveOperation(null);
							break;
						}
				}
			}

			if (!string.IsNullOrEmpty(remove))
			{
				return RemoveFromStaff(model, remove, form);
			}
			var res = form.Validate();
			if (res.Fail)
			{
				AddErrors(res);
				return View(ActionName.Register.ToString(), form);
			}
			if (model.CurrentEmployeeId == null)
			{
				return View(ActionName.Register.ToString(), form);
			}
			return AddToStaff(model, form);
		}

		private ActionResult AddToStaff(TimeSheetData model, Form<TimeSheetData> form)
		{
			if (model.HasStaff)
			{
				// While the crew is working on an operation, the new member is not added yet. The
				// user is asked whether work counts from now or from the operation start, and the
				// answer returns as StartWorkNow or WorkSinceStart.
				var opModel = new ChooseModel(model.StaffIds.FirstOrDefault());
				var question = opModel.Items.FirstOrDefault();
				if (question != null)
				{
					TempData["Question"] = $"Obsada pracuje nad procesem {question} od godziny {question.StartDate}. Jak dodać pracownika do obsady?";
					TempData["Buttons"] = new Button[]
					{
					new Button("pracuje od teraz", "StartWorkNow"),
					new Button($"pracuje od {question.StartDate}", "WorkSinceStart")
					};
				}
				else
				{
					model.AddToStaff();
				}
			}
			else
			{
				model.AddToStaff();
			}

			return View(ActionName.Register.ToString(), form);
		}

		private ActionResult RemoveFromStaff(TimeSheetData model, string remove, Form<TimeSheetData> form)
		{
			var empId = model.Employees
					.FirstOrDefault(e => e.EmployeeName == remove)?.Id;
			if (empId.HasValue)
			{
				// While the crew has an active operation, the user is asked what the leaving
				// employee did. That employee is remembered in CurrentEmployeeId until the answer
				// arrives. With no active operation, the employee is removed at once.
				var opModel = new ChooseModel(model.StaffIds.FirstOrDefault());
				var question = opModel.Items.FirstOrDefault();
				if (question != null)
				{
					TempData["Question"] = $"Pracownik rozpoczął pracę nad procesem {question} o godzinie {question.StartDate}. Co robił pracownik?";
					TempData["Buttons"] = new Button[]
					{
					new Button("nie pracował - usuń ten zapis", "DidnWork"),
					new Button("pracował do teraz", "WorkUntillNow"),
					new Button("pracował, ale zejdzie ze stanowiska po zakończeniu tego procesu", "WillWorkToEnd"),
					};
					model.CurrentEmployeeId = empId;
				}
				else
				{
					model.RemoveFromStaff(empId.Value);
				}
			}

			return View(ActionName.Register.ToString(), form);
		}


		#endregion
		#region Employee
		/// <summary>
		/// Opened from the Register post with its model in TempData.
		/// </summary>
		public ActionResult EmployeeTime()
		{
			var form = new TimeRegistrationForm(this).EmployeeTimeForm((TimeSheetData)TempData["Model"], null);

			return View(ActionName.Register.ToString(), form);
		}
		[HttpPost]
		public ActionResult EmployeeTime(TimeSheetData model, string submitBtn)
		{
			ModelState.Clear();
			if (submitBtn != null)
			{
				if (submitBtn == "Powrót")
				{
					TempData["Model"] = model;
					return RedirectToAction(ActionName.Register.ToString());
				}
				else
				{
					// A numeric submitBtn selects that employee, and any other value clears the
					// selection.
					model.CurrentEmployeeId = int.TryParse(submitBtn, out int empId) ? empId : default(int?);
				}
			}
			var form = new TimeRegistrationForm(this).EmployeeTimeForm(model, null);
			return View(ActionName.Register.ToString(), form);
		}
		#endregion

	}
}
