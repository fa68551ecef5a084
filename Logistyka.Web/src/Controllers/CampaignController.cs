/*
 * Runs a multi-step paint-campaign terminal with these stages: loading stock sheets, unloading and
 * registering finished quantities, recording paint fills, closing a shift or campaign, managing
 * campaign lines, printing reports and reclassifying lots. Most POST actions rebuild their model
 * from posted fields. They then dispatch on the caption of the pressed button, move the wizard
 * forward or back or save, and re-render the same view with the step's error. Several actions
 * share the "Unload", "Register", "Load" and "Fill" views. A confirmation dialog set by one action
 * is answered by posting "Tak" or "Nie" to another. The static Issue.IsLock flag is set while a
 * shift or campaign is being closed, and it blocks every action of this controller until it is
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using Worm;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Lorvirix.Priroren;
using Worm.Ui.Core;
using Logistyka.Web.Extensions;
using Logistyka.Web.ViewModel;
using Logistyka.Web.Models;
using Logistyka.Web.Models.Campaign;
using Worm.Ui.Core.Reports;
using StockInProgress = Logistyka.Web.Models.Campaign.StockInProgress;

namespace Logistyka.Web.Controllers
{
	public class CampaignController : SessionController
	{
		/// <summary>
		/// Runs before each action. While Issue.IsLock is set, any request is turned into a
		/// redirect to the Priroren submenu instead of reaching its action.
		/// </summary>
		protected override void OnActionExecuting(ActionExecutingContext filterContext)
		{
			base.OnActionExecuting(filterContext);
			if (Issue.IsLock)
			{
				// Assigning filterContext.Result stops the action from running. The error goes
				// into TempData because ViewBag would not survive the redirect.
				filterContext.Result = new RedirectToRouteResult(new System.Web.Routing.RouteValueDictionary
				{
					{ "controller", "Home" },
					{ "action", "Submenu"},
					{ "category", "Priroren"},
				});
				filterContext.Controller.TempData["Error"] = "Trwa przejęcie zmiany/zakończenie kampanii, nie można nic rejestrować.";
			}
		}

		/// <summary>
		/// Builds an empty load sheet and checks three preconditions in order: a default machine,
		/// that machine's location, and the Priroren input feature setting. A failure only flags
		/// HasError, so the view still renders.
		/// </summary>
		public ActionResult Load()
		{
			var luadSheet = new LoadSheet();
			var machine = CampaignBase.Machine;
			if (machine == null || machine.IsNew)
			{
				AddError("Nie przypisano domyślnej maszyny dla konfiguracji " + DeviceConfig.Current.DefaultMachine);
				ViewBag.HasError = true;
			}
			else
			{
				var location = LoadSheet.Location;
				if (location == null || location.IsNew)
				{
					AddError("Brak utworzonej lokalizacji maszyny " + machine.Name);
					ViewBag.HasError = true;
				}
				else if (string.IsNullOrEmpty(Settings.PrirorenInputStoreFDef))
				{
					AddError("Nie ustawiona definicja cechy Priroren przyjęcie wyrobu (Konfiguracja\\Dokumenty)");
					ViewBag.HasError = true;
				}
			}
			return View(luadSheet);
		}

		[System.Web.Mvc.HttpPostAttribute]
		public ActionResult Load(int currentStep, int quantity, string lotShortcut = "", int? stockId = default(int?), string scanedCode = null, string submit = null, int? lastStep = null)
		{
			ModelState.Clear();
			var model = new LoadSheet(currentStep, lotShortcut, stockId, scanedCode, quantity, lastStep);

			if (submit != null)
			{
				switch (submit)
				{
					// A successful save returns a fresh sheet so the operator starts the next load
					// from the first step.
					case "Zapisz":
						var saveResult = model.Save(User.BusEmployee());
						if (saveResult.Succeed)
						{
							var empModel = new LoadSheet();
							return View(empModel);
						}
						AddErrors(saveResult);
						break;
					case "Wstecz":
						model.MovePrev();
						break;
					// Answers the removal question shown by RemoveSheet. The model must have
					// resolved Stock from the posted stockId.
					case "Tak":
						var removeResult = model.RemoveStock(model.Stock.Id);
						if (removeResult.Succeed)
						{
							var emptyModel = new LoadSheet();
							return View(emptyModel);
						}
						AddErrors(removeResult);
						break;
					// "Nie" and "Pause" re-render at the current step without advancing. LoadScrap
					// relies on "Pause" for this.
					case "Nie":
						break;
					case "Pause":
						break;
					// Any other caption, or no caption at all, advances one step. The step's
					// validation result then decides whether an error is shown.
					default:
						model.MoveNext();
						break;
				}
			}
			else
			{
				model.MoveNext();
			}
			if (!model.IsValid)
			{
				AddError(model.StepError);
			}
			return View("Load", model);
		}

		[Authorize]
		public ActionResult Unload()
		{
			var data = new LineUnload();
			var preValidate = data.PreValidate();
			if (preValidate.Succeed)
			{
				if (!data.IsInternal)
				{
					data.ToPaintQty = data.CurrentPaintLine.Quantity;
				}
				if (data.ToPaintQty > 0)
				{
					data.CurrentStep = 1;
				}
				else if (data.IsCurrentIssued)
				{
					data.DialogMsg = "Czy chcesz zatwierdzić wykonanie pozycji zlecenia? kliknij TAK<br/>" +
						"Czy chcesz kontynuować wykonywanie pozycji zlecania? kliknij NIE";
					data.CurrentStep = 3;
				}
				else
					return RedirectToAction("SetToPaint");
			}
			else
			{
				AddErrors(preValidate);
				ViewBag.HasError = true;
			}
			return View(data);
		}

		[System.Web.Mvc.HttpPostAttribute]
		public ActionResult Unload(LineUnload model, string submit)
		{
			ModelState.Clear();
			var result = new Result();
			var employee = User.BusEmployee();
			var step = model.CurrentStep;
			if (submit != null)
			{
				switch (submit)
				{
					case "OK":
						// The Save result's Data is cast to int and kept as LastIssueId, so step 2
						// can reprint that issue's label. Quantities are zeroed so the next
						// registration starts from zero.
						result = model.Save(employee, true, true);
						if (result.Fail)
						{
							AddErrors(result);
							break;
						}
						model.ScrapQty = model.OkQty = model.ToPaintQty = 0;
						model.CurrentStep = 2;
						model.DialogMsg = "Czy wydruk jest czytelny?";
						model.LastIssueId = (int)result.Data;
						return View(model);
					case "Wstecz":
						model.MovePrev();
						break;
					case "Tak":
					case "Nie":
						// A break inside this inner switch lands on the View call below, so errors
						// show on the unload view instead of advancing the wizard.
						switch (step)
						{
							case 1:
								// For an external line, "Nie" does nothing. For an internal line,
								// both answers save, and the answer is passed as the save's second
								// flag.
								if (!model.CurrentPaintLine.IsInternal && submit != "Tak")
									break;
								result = model.Save(employee, submit == "Tak", true);
								if (result.Fail)
								{
									AddErrors(result);
									break;
								}
								result.Append(model.ChangeIsDone(employee, true));
								if (result.Fail)
								{
									AddErrors(result);
									break;
								}
								// External lines return to Unload for the next line. Internal
								// lines leave to the submenu.
								if (!model.CurrentPaintLine.IsInternal)
									return RedirectToAction("Unload");
								return RedirectToAction("Submenu", "Home", new { category = Modules.Priroren });
							case 3:
								if (submit != "Tak")
									return RedirectToAction("SetToPaint");
								result.Append(model.ChangeIsDone(employee, true));
								if (result.Fail)
								{
									AddErrors(result);
									break;
								}
								return RedirectToAction("Unload");
							case 2:
								// "Tak" means the print was readable. "Nie" reprints two copies of
								// the last issue's label and asks again.
								if (submit == "Tak")
									return RedirectToAction("Unload");
								var issue = WorkOrderIssue.Get(model.LastIssueId);
								if (issue != null)
								{
									result.Append(LineUnload.PrintLabel(issue, copies: 2));
								}
								model.CurrentStep = 2;
								model.DialogMsg = "Czy wydruk jest czytelny?";
								break;
						}
						return View("Unload", model);
					case "TakRed":
						// Answers the red warning from ChangeIsDone. Calling it again without the
						// total check replaces that warning with the normal confirmation.
						return ChangeIsDone(model.CurrentPaintLine.Id, false);
					case "God":
					case "Second":
					case "Scrap":
						// The caption itself is parsed as the ProductCategory name, and one piece
						// is registered.
						return RedirectToAction("Register", new { category = Enum.Parse(typeof(ProductCategory), submit), qty = 1, fromCategory = LineUnload.FromCategory });
					case "God$Plus":
					case "God$Minus":
					case "Scrap$Plus":
					case "Scrap$Minus":
					case "Second$Plus":
					case "Second$Minus":
						// External lines enter quantities through SetIssueQty. For internal lines,
						// "Scrap$Minus" splits into ["Scrap","Minus"], which gives category Scrap
						// and qty -1.
						if (!model.IsInternal)
							return RedirectToAction("SetIssueQty");
						var pars = submit.Split('$');
						var plusMinus = pars[1] == "Minus" ? -1 : 1;
						return RedirectToAction("Register", new { category = Enum.Parse(typeof(ProductCategory), pars[0]), qty = plusMinus });
				}
				// Only a failed "OK" or a "Wstecz" reaches this point, and both re-render without
				// advancing. Unknown captions fall through to MoveNext.
				if (submit == "OK" || submit == "Wstecz")
					return View("Unload", model);
			}
			model.MoveNext();
			return View("Unload", model);
		}

		/// <summary>
		/// When paintLineid names a line other than the current one, such as a redirect from
		/// SetIssueQty, the quantities are added straight onto that line and saved. Model.Register
		/// and the full-box warning are skipped in that case.
		/// </summary>
		public ActionResult Register(ProductCategory category, int qty, int? scrapQty = default(int?), int? paintLineid = default(int?), ProductCategory fromCategory = ProductCategory.None)
		{
			var model = new LineUnload { CurrentStep = 1 };
			if (paintLineid != null && paintLineid.Value != model.CurrentPaintLine.Id)
			{
				var line = model.SortedLines.FirstOrDefault(l => l.Id == paintLineid.Value);
				if (line != null)
				{
					line.OkQty += qty;
					if (scrapQty != null)
						line.ScrapQty += scrapQty.Value;
					line.Save();
				}
			}
			else
			{
				var result = new Result();
				result.Append(model.Register(category, qty, fromCategory));
				if (scrapQty != null)
					result.Append(model.Register(ProductCategory.Scrap, scrapQty.Value, ProductCategory.None));

				AddErrors(result);
				// Warns only when adding good pieces fills an internal line exactly. For example,
				// with ToPaintQty 20 the warning appears once OkQty reaches 20.
				if (category == ProductCategory.God && qty > 0 && model.IsInternal && model.ToPaintQty == model.OkQty)
				{
					model.WarningMsg = "Skrzynia została zapełniona. Sprawdź ilość w skrzyni, po naciśnięciu OK zostanie wydrukowana etykieta.";
				}
			}
			return View("Unload", model);
		}

		public ActionResult Fill()
		{
			var fill = new Fill();
			var woLine = fill.WorkOrderLine;
			if (woLine == null || woLine.IsNew)
			{
				AddError("Brak wczytanej pozycji zlecenia");
				ViewBag.HasError = true;
			}
			return View(fill);
		}

		[System.Web.Mvc.HttpPostAttribute]
		public ActionResult Fill(int currentStep, string lotShortcut, double paintQty, double activQty, double thinnerQty, double waterQty,
			int? fillId = null, string activEan = null, string thinnEan = null, string scanedCode = null, string submit = null)
		{
			var fill = new Fill(currentStep, scanedCode, lotShortcut, paintQty, activQty, thinnerQty, waterQty, activEan, thinnEan);
			if (submit != null)
			{
				switch (submit)
				{
					case "OK":
						break;
					case "Wstecz":
					case "Anuluj":
						fill.MovePrev();
						break;
					// Answers the dialog from RemoveFill, so fillId must have been posted. wasAll
					// is computed before the removal and records whether every campaign line
					// passes fill.CanRemove.
					case "Tak":
						var campaign = fill.Campaign;
						var wasAll = campaign.Lines.All(fill.CanRemove);
						campaign.RemoveFill(fillId.Value, wasAll);
						return View("Fill", new Fill());
					// Cancelling the removal discards the posted state and starts a new fill.
					case "Nie":
						return View("Fill", new Fill());
					case "Zapisz":
						var result = fill.Save();
						if (result.Succeed)
						{
							return View(new Fill());
						}
						else
						{
							AddErrors(result);
						}
						break;
					default:
						fill.MoveNext();
						break;
				}
			}
			else
			{
				fill.MoveNext();
			}
			if (!fill.IsValid)
			{
				AddError(fill.StepError);
			}
			return View("Fill", fill);

		}

		public ActionResult PaintIssue()
		{
			var model = new Issue { EndCampain = false };
			ValidIssue(model.Campaign);
			return View("PaintIssue", model);
		}

		[System.Web.Mvc.ActionNameAttribute("PaintIssueReturn")]
		public ActionResult PaintIssue(double? qty, bool? end, bool? onlyDone, bool? isUnload)
		{
			if (onlyDone.GetValueOrDefault())
			{
				if (isUnload.GetValueOrDefault())
					return RedirectToAction("Unload");
				else
					return RedirectToAction("Submenu", "Home", new { category = Modules.Priroren });
			}
			var model = new Issue
			{
				PaintScrapQty = qty.Value,
				EndCampain = end.Value,
				CurrentStep = 2
			};
			return View("PaintIssue", model);
		}

		public ActionResult PaintIssueEnd()
		{
			var model = new Issue { EndCampain = true };
			var cam = model.Campaign;
			ValidIssue(cam);
			var isDone = cam.NotIssuedLines.Any(pl => !pl.IsDone);
			if (isDone)
			{
				AddError("Nierozliczona pozycja zamówienia. Zatwierdź wykonanie z menu 'Rozładunek'.");
				ViewBag.HasError = true;
			}
			return View("PaintIssue", model);
		}

		private void ValidIssue(PaintCampaign campaign)
		{
			if (!campaign.NotIssuedFills.Any())
			{
				AddError("Brak dolewek do rozliczenia");
				ViewBag.HasError = true;
			}

		}

		[System.Web.Mvc.HttpPostAttribute]
		public ActionResult PaintIssue(int currentStep, double paintScrapQty, string submit = null)
		{
			var model = new Issue(currentStep, paintScrapQty);
			if (submit != null)
			{
				switch (submit)
				{
					case "OK":
						break;
					case "Wstecz":
						model.MovePrev();
						break;
					// "Zapisz" only sets the confirmation question. The save itself happens when
					// "Tak" answers it.
					case "Zapisz":
						model.DialogMsg = "Czy na pewno zamknąć "
							+ (model.EndCampain ? "kampanię?" : "zmianę?");
						break;
					case "Tak":
						// The lock is held during Save, so concurrent requests to this controller
						// are redirected away. The finally block releases it again if Save throws
						// before the unlock above.
						model.Lock();
						try
						{
							var result = model.Save(User.BusEmployee());
							model.Unlock();
							if (result.Succeed)
							{
								// A closed campaign returns to the submenu. A closed shift logs
								// the user out.
								if (model.EndCampain)
									return RedirectToAction("Submenu", "Home", new { category = Modules.Priroren });
								else
									return RedirectToAction("LogOut", "Account");
							}
							AddErrors(result);
						}
						finally
						{
							if (Issue.IsLock)
								model.Unlock();
						}
						break;
					case "Nie":
						return View(model);
					default:
						model.MoveNext();
						break;
				}
			}
			else
			{
				model.MoveNext();
			}

			if (!model.IsValid)
			{
				AddError(model.StepError);
			}
			return View(model);
		}

		public ActionResult LoadScrap(string lot, int qty, bool usable, int? stockId)
		{
			var step = stockId == null ? usable ? 4 : 3 : 1;
			return Load(step, qty, lot, stockId, lastStep: stockId != null ? usable ? 4 : 3 : default(int?), submit: stockId != null ? "Dalej" : "Pause");
		}

		public ActionResult RemoveLine(Form<AddLine> form)
		{
			var pl = PaintLine.Get(form.Model.SelectedPaintLineId);
			if (!form.Model.CanRemove(pl))
			{
				AddErrors(new Result().AddError("Nie można usunąć pozycji, posiada już zarejestrowane ilości"));
				return View("Register", form);
			}
			TempData["Question"] = "Czy na pewno chcesz usunąć pozycję '" + pl.SalesOrderShortcut + "'?";
			return View("Register", form);
		}

		public ActionResult AddPaintLine(AddLine model)
		{
			Form<AddLine> form = new CampaignFrom(this).AddLine(model);
			if (model.Schedule != null)
			{
				AddErrors(model.Save());
				if (ModelState.IsValid)
				{
					return RedirectToAction("AddPaintLine");
				}
			}
			else
			{
				AddErrors(CampaignFrom.ValidateSettings());
			}
			return View("Register", form);
		}

		[System.Web.Mvc.HttpPostAttribute]
		public ActionResult AddPaintLine(AddLine model, string submitBtn)
		{
			ModelState.Clear();
			Form<AddLine> form = new CampaignFrom(this).AddLine(model);
			if (submitBtn != null)
			{
				switch (submitBtn)
				{
					case "Tak":
						AddErrors(model.RemoveSelected());
						break;
					case "Usuń":
						if (model.SelectedPaintLineId != null)
						{
							return RemoveLine(form);
						}
						break;
					case "Lista":
						// Hands off to the task list for this machine. jsonUrl carries a literal
						// "{0}" as the campaignno value.
						return RedirectToAction("Index", "Task", new
						{
							machineId = CampaignBase.Machine.Id,
							returnUrl = UrlHelper.Action("AddPaintLine"),
							jsonUrl = UrlHelper.Action("AddPaintLine", new { campaignno = "{0}" }),
						});
				}
			}
			if (model.Schedule != null)
			{
				AddErrors(model.Save());
			}
			return View("Register", form);
		}

		public ActionResult ChangeIsDone(int lineId, bool checkTotal = true)
		{
			var model = new LineUnload { CurrentStep = 1 };
			model.SetCurrentLine(lineId);
			if (model.CurrentPaintLine.IsInternal)
			{
				if (checkTotal && model.CurrentPaintLine.ToDoQty > 0)
				{
					model.DialogMsgRed = "Nie wykonałeś całej pozycji zlecenia czy chcesz mimo to zamknąć i rozliczyć pozycję?";
				}
				else if (model.OkQty > 0 && model.ToPaintQty != model.OkQty)
				{
					model.DialogMsg = "Częściowe zapełnienie. Przekazanie na magazyn Wyrobów Gotowych?";
				}
				else
				{
					model.DialogMsg = "Czy chcesz zatwierdzić wykonanie pozycji '" + model.CurrentPaintLine.SalesOrderShortcut + "'?";
				}
			}
			else
			{
				model.DialogMsg = "Czy chcesz zatwierdzić wykonanie pozycji '" + model.CurrentPaintLine.SalesOrderShortcut + "'?";
			}

			return View("Unload", model);
		}

		public ActionResult Fills(double qty, bool end)
		{
			var model = new Issue { PaintScrapQty = qty, EndCampain = end };
			return View(model);
		}

		public ActionResult Lines(double? qty, bool? end, bool? onlyDone, bool? isUnload)
		{
			return View("Lines", new LinesList(qty, end, onlyDone, isUnload));
		}

		public ActionResult RemoveFill(int fillId)
		{
			var model = new Fill();
			var fill = PaintFill.Get(fillId);
			model.DialogMsg = "Czy na pewno chcesz usunąć dolewkę " + fill + "?";
			model.FillId = fillId;
			return View("Fill", model);
		}

		public ActionResult SetToPaint(SetToPaintQty model)
		{
			return View("Register", new CampaignFrom(this).SetToPaintQty(model));
		}

		[System.Web.Mvc.HttpPostAttribute]
		public ActionResult SetToPaint(SetToPaintQty model, string submitBtn)
		{
			// Saves only when the form validates, then opens a fresh unload with the new quantity
			// to paint.
			Form<SetToPaintQty> form = new CampaignFrom(this).SetToPaintQty(model);
			Result validResult = form.Validate();
			if (validResult.Succeed)
			{
				model.Save();
				return View("Unload", new LineUnload());
			}
			AddErrors(validResult);
			return View("Register", form);
		}

		public ActionResult SetIssueQty(SetIssueQty model)
		{
			return View("Register", new CampaignFrom(this).SetIssueQty(model));
		}

		[System.Web.Mvc.HttpPostAttribute]
		public ActionResult SetIssueQty(SetIssueQty model, string submitBtn)
		{
			Form<SetIssueQty> form = new CampaignFrom(this).SetIssueQty(model);
			switch (submitBtn)
			{
				case "Tak":
					// The scrap quantity is what was taken minus what was good. For example,
					// TakenQty 10 and GodQty 8 register 2 as scrap, directly on CurrentLineId.
					return RedirectToAction("Register", new { category = ProductCategory.God, qty = model.GodQty, scrapQty = model.TakenQty - model.GodQty, paintLineid = model.CurrentLineId });
				case "Nie":
					break;
				default:
					// The first submit only validates and asks for confirmation of the good
					// quantity. The "Tak" answer then triggers the registration.
					var result = form.Validate();
					if (result.Succeed)
					{
						TempData["Question"] = string.Format("Czy na pewno wykonałeś {0}szt?", model.GodQty);
					}
					else
					{
						AddErrors(result);
					}
					break;
			}
			return View("Register", form);
		}

		public ActionResult RemoveSheet(int stockId)
		{
			var stock = new StockInProgress(Stock.Get(stockId));
			var model = new LoadSheet { DialogMsg = string.Format("Czy na pewno chcesz usunąć partię {0} {1}szt?", stock.Ware, stock.Quantity), StockId = stockId };
			return View("Load", model);
		}


		public ActionResult PrintDoneLines(bool aggregated, bool isUnload)
		{
			var result = CampaignBase.GetCampaign().NotIssuedLines.Where(l => l.IsDone).ToArray().QuickPrint("Wykonanie",
				DeviceConfig.Current.Printer2, new[] { new[] { "prAggr", aggregated.ToString() }});
			if (result.Fail)
			{
				AddErrors(result);
			}
			if (result.Succeed)
			{
				if (!isUnload)
					return RedirectToAction("Submenu", "Home", new { category = Modules.Priroren });
				return RedirectToAction("Unload");
			}
			return View("Lines", new LinesList(null, null, true, isUnload));
		}

		public ActionResult PrintReport(PrintReport model, int? campNo, int? shift)
		{
			var result = new Result();
			if (campNo != null)
			{
				var camp = PaintCampaign.Get(campNo);
				var printer = DeviceConfig.Current.Printer2;
				if (shift == null)
				{
					if (camp.FinishDate == null)
					{
						AddError(string.Format("Kampania {0} nie została zamknięta, nie można wydrukować raportu", campNo));
					}
					else if (!string.IsNullOrEmpty(printer))
					{
						result.Append(camp.QuickPrint("RaportKampania", printer));
					}
				}
				else if (!string.IsNullOrEmpty(printer))
				{
					result.Append(camp.QuickPrint("RaportZmiana", printer, new[] { new[] { "prShift", shift.ToString() } }));
				}
			}
			if (result.Fail)
			{
				AddErrors(result);
			}

			return View(model);
		}

		[System.Web.Mvc.HttpPostAttribute]
		public ActionResult PrintReport(PrintReport model, string submit)
		{
			ModelState.Clear();
			if (submit != null)
			{
				switch (submit)
				{
					case "Wstecz":
						model.MovePrev();
						break;
					// "Zapisz" re-renders the current step without moving.
					case "Zapisz":
						break;
					default:
						model.MoveNext();
						break;
				}
			}
			else
			{
				model.MoveNext();
			}
			if (!model.IsValid)
			{
				AddError(model.StepError);
			}
			return View(model);
		}

		public ActionResult ChangeKind(ChangeLotKind model)
		{
			if (model == null)
				model = new ChangeLotKind();
			model.EmployeeId = User.BusEmployeeId();
			var featureName = Settings.Instance.AllowChangeKindFDef;
			if (string.IsNullOrEmpty(featureName))
			{
				AddError("Nie wprowadzono nazwy cechy wskazującej na możliwość przekwalfikowania (AllowChangeKindFDef)");
				ViewBag.HasError = true;
			}
			else if (ChangeLotKind.AllowChangeFeatureDef == null)
			{
				AddError("Nie znaleziono cechy pracownika produkcyjnego " + featureName);
				ViewBag.HasError = true;
			}
			else if (model.CurrentStep == 1)
			{
				if ((bool)(model.Employee.Features[ChangeLotKind.AllowChangeFeatureDef].Value ?? false))
				{
					model.CurrentStep = 2;
				}
				else
				{
					AddError("Zalogowany użytkownik nie ma prawa do przekwalfikowania.");
				}
			}
			return View(model);
		}


		[System.Web.Mvc.HttpPostAttribute]
		public ActionResult ChangeKind(ChangeLotKind model, string submit)
		{
			model.EmployeeId = User.BusEmployeeId();
			ModelState.Clear();
			if (submit != null)
			{
				switch (submit)
				{
					case "Wstecz":
						model.MovePrev();
						break;
					// Saving first advances and validates the final step. The save runs in a
					// transaction, and success returns a fresh model at step 2 that keeps the
					// master employee.
					case "Zapisz":
						model.MoveNext();
						if (!model.IsValid)
						{
							break;
						}
						var result = HmSystemExtensions.InvokeInTransaction(model.Save, true);
						if (result.Succeed)
						{
							return View(new ChangeLotKind { MasterEmployeeId = model.MasterEmployeeId, CurrentStep = 2 });
						}
						ModelState.AddModelError("error", result.ToString());
						break;
					default:
						model.MoveNext();
						break;
				}
			}
			else
			{
				model.MoveNext();
			}
			if (!model.IsValid)
			{
				AddError(model.StepError);
			}
			return View(model);
		}
	}
}
