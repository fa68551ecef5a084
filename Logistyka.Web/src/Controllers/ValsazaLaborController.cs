/*
 * Drives the shop-floor terminal screens for cutting work: collecting the employees on the job,
 * stepping through the cutting wizard, choosing a program, sheets and usable scraps, and printing
 * lot labels. Each POST rebuilds a step model from the posted fields and the submit button's
 * caption, calls MovePrev, MoveNext, Save or a step action on it, and re-renders the view with the
 * model's step error. Employee ids travel between requests as a string parsed by ToInts, and
 * CuttingValsaza's GET clears the cookie and session scan data, so it must be reached before a new
 * scan begins.
 */
using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using Logistyka.Web.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Worm.Settings;
using Contractor = Hydra.Enova.Contractor;
using EnovaFeatureDef = Hydra.Enova.EnovaFeatureDef;

namespace Logistyka.Web.Controllers
{
	public class ValsazaLaborController : SessionController
	{
		public ActionResult AddEmployees(string id = null)
		{
			// An empty id gives an empty employee list; otherwise the ids came from a previous
			// redirect's ToCsv.
			var jam = string.IsNullOrEmpty(id) ? new ValsazaLaborData() : new ValsazaLaborData(id.ToInts());
			return View("Register", EmployeeForm(jam));
		}

		[HttpPost]
		public ActionResult AddEmployees(ValsazaLaborData model, string remove, string submitBtn)
		{
			// Clearing the model state makes the view render values from the model, not the posted
			// ones, so removed or added employees show correctly.
			ModelState.Clear();
			if (submitBtn == "Zapisz")
				return RedirectToAction("CuttingValsaza", new { id = model.EmployeeIds.ToCsv() });

			var form = EmployeeForm(model);
			if (!string.IsNullOrEmpty(remove))
			{
				// The employee is matched by its displayed name, the value the remove button
				// posts; an unknown name leaves the list unchanged.
				var employeeId = model.Employees.FirstOrDefault(e => e.EmployeeName == remove)?.Id;
				if (employeeId != null)
					model.EmployeeIds.Remove(employeeId.Value);

				return View("Register", form);
			}

			var result = form.Validate();

			if (result.Fail)
				AddErrors(result);
			else
				form.Model.EmployeeIds.Add(form.Model.CurrentEmployee);

			return View("Register", form);
		}

		private Form<ValsazaLaborData> EmployeeForm(ValsazaLaborData data)
		{
			var ret = GetForm(data);
			ret.ReturnUrl = UrlHelper.Action("CuttingValsaza");
			ret.Field(m => m.CurrentEmployee)
				.PrefixTrigger(Settings.Instance.EmployeePrefix)
				.WithLabel("Dodaj pracownika")
				.WithInfo("Zeskanuj/wprowadź kod pracownika")
				.WithValidate(m => (Employee.Get(m.CurrentEmployee) == null ? new Result().AddError($"Brak użytkownika o kodzie {m.CurrentEmployee}") : new Result()));

			// The id list is a hidden field so it is posted back with each scan and the list
			// survives between requests.
			ret.Field(m => m.EmployeeIds).Hidden();
			ret.Field(m => m.Employees).WithLabel("Pracownik").DontSend();

			// The save button is drawn only once at least one employee is on the list.
			ret.Button("Zapisz", "Zapisz").RenderIf(m => m.EmployeeIds.Any());

			return ret;
		}

		public ActionResult CuttingValsaza(string id = null)
		{
			// Resetting the scan data here gives each new cutting run an empty state; the POST
			// redirects back here after a save for the same reason.
			CuttingLineData.Init();
			CookieHelper.DeleteCookies(ValsazaLaborData.CookiePrefix); //czyścimy cookies z danymi z poprzednich scanownaia
			UsableScrapData.Clear();
			CuttingLineData.ClearData();

			var nameFeature = Settings.Instance.ContractorNameFeatureDef;
			// A configured contractor name feature that enova does not define only adds a page
			// error; the page still opens.
			if (nameFeature != null && EnovaFeatureDef.GetDef(nameFeature, typeof(Contractor).FullName) == null)
				ModelState.AddModelError("", $"Nie znaleziono cechy kontrahenta Enova{nameFeature}");

			if (!string.IsNullOrEmpty(id))
				return View(new ValsazaLaborData(id.ToInts()));
			// Without ids the logged-in user's own employee is used, and a non-positive id gives
			// an empty list.
			return View(new ValsazaLaborData(new[] { User.BusEmployeeId() }.Where(e => e > 0)));
		}

		[HttpPost]
		public ActionResult CuttingValsaza(ValsazaLaborData model, string submit = null)
		{
			ModelState.Clear();
			// The program code is cleared on every post, before the button's action runs.
			model.ClearProgramCode();
			switch (submit)
			{
				case "Anuluj":
					break;
				case "Wstecz":
					model.MovePrev();
					break;
				case "Zapisz":
					// Saving with no employees on the list books the work on the logged-in user's
					// employee.
					var employees = model.Employees.Any() ? model.Employees : new[] { User.BusEmployee() };
					// The save runs in one transaction, so a failing result commits nothing and
					// the wizard stays on its step with the error.
					var result = HmSystemExtensions.InvokeInTransaction(() => model.Save(employees));
					if (result.Succeed)
						return RedirectToAction("CuttingValsaza", new { id = model.EmployeeIds.ToCsv() });

					AddError(result.ToString());
					break;
				case "OK":
					// OK fills the lines at the pieces step and sets the labor quantities at the
					// pieces-edit step; at other steps it only re-renders.
					if (model.CurrentStep == ValsazaLaborData.PiecesStepNo)
						model.FillLines();
					if (model.CurrentStep == ValsazaLaborData.PiecesEditStepNo)
					{
						model.SetLaborQty();
						model.WarningMsg = null;
					}
					break;
				default:
					// Any other caption, including none, advances the wizard.
					model.MoveNext();
					break;
			}

			if (!model.IsValid)
				AddError(model.StepError);
			else if((model.CurrentStep == ValsazaLaborData.PiecesStepNo) && (model.CurrentLineId.HasValue))
				ViewBag.ScrollTo = model.CurrentLineId;

			if (Request.IsAjaxRequest())
				return PartialView(model);

			return View("CuttingValsaza", model);
		}

		public ActionResult ChooseProgram(string programShortcut = null, string employeeIds = null)
		{
			if (string.IsNullOrEmpty(employeeIds))
				employeeIds = User.BusEmployeeId().ToString();

			TempData["EmployeeIds"] = employeeIds;
			if (string.IsNullOrEmpty(programShortcut))
				return View(ProgramData.Load());

			// Dashes around a scanned shortcut are trimmed before the program is looked up.
			programShortcut = programShortcut.Trim('-');
			var document = ProgramData.Get(programShortcut);
			var result = document.Check();

			if (result.Fail)
			{
				AddError(result.ToString());
				return View(ProgramData.Load());
			}

			// The POST action is called with no submit value, so it takes the default branch and
			// moves on from the program step.
			return CuttingValsaza(new ValsazaLaborData(employeeIds.ToInts()) { ProgramShortcut = programShortcut, CurrentStep = ValsazaLaborData.ProgramStepNo });
		}

		public ActionResult ChooseLine(int? wolId = default, string employeeIds = null)
		{
			if (string.IsNullOrEmpty(employeeIds))
				employeeIds = User.BusEmployeeId().ToString();

			return View("CuttingValsaza", new ValsazaLaborData(employeeIds?.ToInts()) { CurrentStep = ValsazaLaborData.PiecesEditStepNo, CurrentLineId = wolId, IsLineEdit = true });
		}

		public ActionResult UsableScraps(string submit, string employeeIds)
		{
			var model = new ValsazaLaborData(employeeIds.ToInts()) { CurrentStep = ValsazaLaborData.UsableScrapStepNo };
			// The "Lista" button returns to the wizard at the scrap step instead of the scrap
			// entry view.
			if (submit == "Lista")
				return View("CuttingValsaza", model);

			return View(model);
		}

		[HttpPost]
		public ActionResult UsableScraps(double? dim1, double? dim2, int? qty, string employeeIds)
		{
			var usableScrap = new UsableScrapData(dim1, dim2, qty);
			// IsValid holds an error message; an empty one means the dimensions and quantity are
			// acceptable.
			if (!string.IsNullOrEmpty(usableScrap.IsValid))
			{
				AddError(usableScrap.IsValid);
				return View(new ValsazaLaborData(employeeIds.ToInts()) { CurrentStep = ValsazaLaborData.UsableScrapStepNo });
			}

			// The scrap is saved only when model binding found no errors in the posted numbers.
			if (ModelState.IsValid)
				usableScrap.Save();

			return View(new ValsazaLaborData(employeeIds.ToInts()) { CurrentStep = ValsazaLaborData.UsableScrapStepNo });
		}

		public ActionResult RemoveUsableScrap(int id, string employeeIds)
		{
			UsableScrapData.Delete(id);
			return View(nameof(UsableScraps), new ValsazaLaborData(employeeIds.ToInts()) { CurrentStep = ValsazaLaborData.UsableScrapStepNo });
		}

		public ActionResult FillAll(string id)
		{
			// The warning is only shown here; the lines are filled when the operator then posts OK
			// at this step.
			var model = new ValsazaLaborData(id.ToInts()) { CurrentStep = ValsazaLaborData.PiecesStepNo, WarningMsg = "Dla wszytkich pozycji ilość dobrych zostanie ustawiona na ilość do wykonania. " };
			return View("CuttingValsaza", model);
		}

		public ActionResult ChooseSheet(string program, string submit, string employeeIds)
		{
			TempData["EmployeeIds"] = employeeIds;
			var model = new UsedStockData(program);
			if (submit == "Produkty")
				return View("CuttingValsaza", new ValsazaLaborData(employeeIds.ToInts()) { CurrentStep = ValsazaLaborData.PiecesStepNo });

			return View("ChooseSheet", model);
		}

		[HttpPost]
		public ActionResult ChooseSheet(int currentStep, string program, string scanedCode = null, int? locationId = default, int? sheetQty = default, string submit = null,
			bool skipWarning = false, string employeeIds = null, bool? scanEmployee = default)
		{
			TempData["EmployeeIds"] = employeeIds;
			// Zero is kept as the employee when no employee code is scanned.
			int? employeeId = 0;
			if (!string.IsNullOrEmpty(scanedCode))
			{
				if (scanEmployee == true)
				{
					var result = new Result();
					var employee = scanedCode.GetEmployee(result);
					if (result.Fail)
					{
						AddError(result.ToString());
						// An unknown employee code re-renders the step with the error and employee
						// 0, without applying the button.
						return View(new UsedStockData(currentStep, program, scanedCode, locationId, sheetQty, employeeId));
					}
					employeeId = employee.Id;
				}
			}
			var model = new UsedStockData(currentStep, program, scanedCode, locationId, sheetQty, employeeId);

			switch (submit) 
			{
				case "Anuluj":
					// Cancel steps back only from the last step; elsewhere it just re-renders.
					if (currentStep == UsedStockData.LastStepNo)
						model.MovePrev();
					break;
				case "Wstecz":
					model.MovePrev();
					break;
				case "Zapisz":
					var result = model.Save();
					if (result.Succeed)
						return View(new UsedStockData(program));

					AddError(result.ToString());
					break;
				default:
					model.MoveNext(skipWarning);
					break;
			}

			if (!model.IsValid)
				AddError(model.StepError);

			return View(model);
		}

		public ActionResult SetSheetQty(string employeeIds)
		{
			return View("CuttingValsaza", new ValsazaLaborData(employeeIds.ToInts()) { CurrentStep = ValsazaLaborData.SheetQtyStepNo });
		}

		public ActionResult PrintLotLabel() => View(new LotLabelData());

		[HttpPost]
		public ActionResult PrintLotLabel(int currentStep, string scanedCode = null, string lotShortcut = null, int? qty = default, string submit = null)
		{
			// A scanned code takes priority over a typed lot shortcut.
			var barCode = string.IsNullOrEmpty(scanedCode) ? lotShortcut : scanedCode;
			var model = new LotLabelData(currentStep, barCode, qty);

			switch (submit)
			{
				case "Wstecz":
					model.MovePrev();
					break;
				case "Potwierdź":
					var result = model.PrintLabel();
					if (result.Succeed)
						return View(new LotLabelData());
					AddError(result.ToString());
					break;
				default:
					model.MoveNext();
					break;
			}

			if (!model.IsValid)
				AddError(model.StepError);

			return View(model);
		}

		public ActionResult RemoveUsedSheet(string program, int stockid)
		{
			ValsazaUsedStockData.Remove(program, stockid);
			return RedirectToAction("ChooseSheet", "ValsazaLabor", new { program });
		}

		public ActionResult ChooseUsableScraps(int locationId, string program, int? stockId = default)
		{
			// With a stock id the screen opens at the edit step for that stock; otherwise at the
			// list.
			var model = new ChooseUsableData(stockId == null ? ChooseUsableData.ChooseStepNo : ChooseUsableData.EditStepNo, locationId, program, stockId);
			if(stockId != null)
            {
				var result = new Result();
				model.ValidStock(result);
				if (result.Fail)
                {
					model.IsValid = false;
					AddError(result.ToString());
					// A stock that fails validation sends the screen back to the list with the
					// error.
					model.CurrentStep = ChooseUsableData.ChooseStepNo;
				}
				ViewBag.ScrollTo = stockId;
			}
			return View(model);
		}

		[HttpPost]
		public ActionResult ChooseUsableScraps(int currentStep, int locationId, string program, int? stockId = default, string submit = null, double? takenQty = default, int? employeeId = default)
		{
			var model = new ChooseUsableData(currentStep, locationId, program, stockId, takenQty, employeeId);

			switch (submit)
			{
				case "Wstecz":
					model.MovePrev();
					break;
				case "Potwierdź":
					model.IsValid = model.Valid().Succeed;
					if(model.IsValid)
                    {
						model.Save();
						// After a confirmed save the screen returns to the list of scraps for the
						// location.
						model.CurrentStep = ChooseUsableData.ChooseStepNo;// powrót do głównego okna
					}
					break;
				case "Powrót":
					// Going back shows the sheet screen at its lot step for the same location and
					// program.
					return View("ChooseSheet", new UsedStockData(UsedStockData.LotStepNo, program, null, locationId));
				default:
					model.MoveNext();
					break;
			}

			if (!model.IsValid)
				AddError(model.StepError);

			return View(model);
		}
	}
}
