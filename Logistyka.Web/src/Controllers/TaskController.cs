/*
 * Drives the production task screens. Every action renders the single "Register" view with a form
 * that TaskForm builds for one operation: task list, details, machine or work-center filter, move,
 * return, issue, close, usage, lot allocation or lot list. GET actions build the operation model
 * from the TaskList's Schedule. POST actions clear ModelState and branch on the submitted button
 * value. Saves run through HmSystemExtensions.InvokeInTransaction. On success they redirect to
 * Details with the result text as info; on failure they add the errors and show the form again.
 * Allocate is reached from Move, Return and Usage with a returnUrl that leads back with
 * doNotClear=true, so lots picked there survive the round trip. RedirectToRegister hands work
 * registration over to the TimeRegistration controller.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using Logistyka.Web.Models.Task;
using Logistyka.Web.Models.WorkInProgress;
using Logistyka.Web.ViewModel;
using Worm;

namespace Logistyka.Web.Controllers
{
    [AuthorizeAccess]
    public class TaskController : SessionController
    {
        /// <summary>
        /// Only arguments that are supplied and not empty overwrite the defaults of the TaskList
        /// built from workCenterId and machineId. DateFilter.None leaves the TaskList's own filter
        /// in place.
        /// </summary>
        public ActionResult Index(int? workCenterId = null, int? machineId = null, int? scheduleId = null, int? workOrderId = null
            , string returnUrl = null, string choosedUrl = null, DateFilter dateFilter = DateFilter.None)
        {
            var taskList = new TaskList(workCenterId, machineId);
            if (scheduleId.HasValue)
            {
                taskList.ScheduleId = scheduleId.Value;
            }
            if (workOrderId.HasValue)
            {
                taskList.WorkOrderId = workOrderId.Value;
            }
            if (!String.IsNullOrEmpty(returnUrl))
            {
                taskList.ReturnUrl = returnUrl;
            }
            if (!String.IsNullOrEmpty(choosedUrl))
            {
                taskList.ChoosedUrl = choosedUrl;
            }
            if (dateFilter != DateFilter.None)
            {
                taskList.DateFilter = dateFilter;
            }

            // Wczytanie pozycji przed wyłaczeniem filtra tylko na potrzeby akcji Register
            taskList.Lines.ToArray();

            var model = new TaskForm(this).List(taskList);

            // LoadResult is read after List so that loading errors appear on the rendered list.
            if (taskList.LoadResult.Fail)
            {
                AddErrors(taskList.LoadResult);
            }

            return View("Register", model);
        }

        [HttpPost]
        public ActionResult Index(TaskList model)
        {
            // When the filter leaves exactly one task, that task's schedule is picked
            // automatically, so one posted line behaves like a click on it.
            if (model.Lines.Count() == 1)
            {
                model.ScheduleId = model.Lines.First().ScheduleId;
            }

            var listModel = new TaskForm(this).List(model);

            if (model.Schedule != null)
            {
                if (!String.IsNullOrEmpty(model.ChoosedUrl))
                {
                    // ChoosedUrl is decoded and used as a format string with ScheduleId as {0}:
                    // "/X/Y?scheduleId={0}" with ScheduleId 42 gives "/X/Y?scheduleId=42". A
                    // target that is not local is ignored and the normal flow continues.
                    var decodeUrl = Server.UrlDecode(model.ChoosedUrl);
                    var choosedTarget = String.Format(decodeUrl, model.ScheduleId);
                    if (Url.IsLocalUrl(choosedTarget))
                    {
                        return Redirect(choosedTarget);
                    }
                }

                // With task actions defined, the details form is shown; if building it leaves
                // ModelState invalid, the list form is shown instead. With no actions, the user
                // goes straight to work registration.
                if (TaskList.Actions != null && TaskList.Actions.Any())
                {
                    var detailsModel = new TaskForm(this).Details(model);
                    return View("Register", ModelState.IsValid ? detailsModel : listModel);
                }
                else
                {
                    return RedirectToRegister(listModel, UrlHelper.Action("Index"));
                }
            }

            return View("Register", listModel);
        }


        public ActionResult Details(TaskList model, string info)
        {
            // Save actions redirect here with their result text as info; TempData carries it into
            // the rendered page.
            if (!String.IsNullOrEmpty(info))
            {
                TempData["Message"] = info;
            }

            var detailsModel = new TaskForm(this).Details(model);
            return View("Register", detailsModel);
        }

        public ActionResult Machine(TaskList model)
        {
            var form = new TaskForm(this).Machine(model);
            return View("Register", form);
        }

        [HttpPost]
        public ActionResult Machine(TaskList model, string submitBtn)
        {
            return RedirectToAction("Index", new
            {
                machineId = submitBtn=="Clear" ? DbObject.ZeroId : model.MachineId
            });
        }

        public ActionResult WorkCenter(TaskList model)
        {
            var form = new TaskForm(this).WorkCenter(model);
            return View("Register", form);
        }

        [HttpPost]
        public ActionResult WorkCenter(TaskList model, string submitBtn)
        {
            return RedirectToAction("Index", new
            {
                machineId = submitBtn == "Clear" ? model.MachineId : DbObject.ZeroId,
                WorkCenterId = submitBtn == "Clear" ? DbObject.ZeroId : model.WorkCenterId
            });
        }

        public ActionResult Staff()
        {
            return RedirectToAction("Staff", "TimeRegistration",
                new { returnUrl = UrlHelper.Action("Index")});
        }

        /// <summary>
        /// doNotClear is true only on the way back from Allocate, so lots allocated there are not
        /// wiped by ClearLots. When planQty is omitted, PlanQty falls back to the work order line's
        /// plan quantity, so Schedule and its WorkOrderLine must not be null.
        /// </summary>
        public ActionResult Move(TaskList model, int? bomLineId = null, decimal? planQty = null, bool doNotClear = false
            , string description = null)
        {
            if (!doNotClear)
            {
                model.ClearLots();
            }

            var move = new Move(model.Schedule) { BomLineId = bomLineId ?? 0
                                                , PlanQty = planQty ?? model.Schedule.WorkOrderLine.PlanQty
                                                , Description = description};

            var detailsModel = new TaskForm(this).Move(move);
            return View("Register", detailsModel);
        }

        [HttpPost]
        public ActionResult Move(Move model, string submitBtn)
        {
            // Clearing ModelState makes the re-rendered form show the model's current values
            // rather than the posted ones, and drops binding errors.
            ModelState.Clear();

            switch (submitBtn)
            {
                // Allocation needs a selected line. The redirect passes the Move type as
                // parentModel and a returnUrl that reopens Move with the same line, quantity and
                // description and with doNotClear=true.
                case "Allocate":
                    if (model.CurrentLine == null)
                    {
                        // break falls through to the shared re-render at the end of the switch, so
                        // the error appears on the move form.
                        AddError("Nie wybrano pozycji");
                        break;
                    }
                    else
                    {
                        return RedirectToAction("Allocate", new
                        {
                            scheduleId = model.ScheduleId,
                            bomLineId = model.BomLineId,
                            planQty = model.PlanQty,
                            parentModel = typeof(Move),
                            returnUrl = UrlHelper.Action("Move", new
                            {
                                scheduleId = model.ScheduleId,
                                bomLineId = model.BomLineId,
                                planQty = model.PlanQty,
                                doNotClear = true,
                                description = model.Description
                            })
                        });
                    }
                case "Fifo":
                    if (model.CurrentLine == null)
                    {
                        AddError("Nie wybrano pozycji");
                        break;
                    }
                    else
                    {
                        model.Fifo();
                        var moveModel = new TaskForm(this).Move(model);
                        return View("Register", moveModel);
                    }
                case "Zmień":
                    // Turns the plan quantity into an editable field on the re-rendered form.
                    model.EditPlanQty = true;
                    var changeModel = new TaskForm(this).Move(model);
                    return View("Register", changeModel);
                case "Przenieś":
                    // Errors block the move. Warnings alone are shown through TempData["Warn"] and
                    // the form is shown again, and the user must press "OK", which saves without
                    // validating again.
                    var result = model.Validate();
                    if (result.ErrorsAndWarnings.Any())
                    {
                        if (result.Fail)
                        {
                            AddErrors(result);
                            break;
                        }
                        else
                        {
                            TempData["Warn"] = string.Join(", ", result.Warnings);
                            break;
                        }
                    }
                    else
                    {
                        return MoveResult(model);
                    }
                case "OK":
                    return MoveResult(model);
            }

            var outputModel = new TaskForm(this).Move(model);
            return View("Register", outputModel);
        }

        /// <summary>
        /// Success redirects to Details, which shows result.ToString() as a message; failure keeps
        /// the user on the move form with the errors added.
        /// </summary>
        private ActionResult MoveResult(Move model)
        {
            var result = HmSystemExtensions.InvokeInTransaction(model.Save);
            if (result.Fail)
            {
                AddErrors(result);
                var outputModel = new TaskForm(this).Move(model);
                return View("Register", outputModel);
            }

            return RedirectToAction("Details", "Task", new { scheduleId = model.ScheduleId, info = result.ToString() });
        }

        /// <summary>
        /// Unlike Move, a missing quantity defaults to 0 here rather than to the plan quantity.
        /// </summary>
        public ActionResult Return(TaskList model, int? bomLineId = null, decimal? productQty = null, bool doNotClear = false
            , string description = null)
        {
            if (!doNotClear)
            {
                model.ClearLots();
            }

            var ret = new Return(model.Schedule)
            {
                BomLineId = bomLineId ?? 0,
                ProductQty = productQty ?? 0m,
                Description = description
            };

            var detailsModel = new TaskForm(this).Return(ret);
            return View("Register", detailsModel);
        }

        [HttpPost]
        public ActionResult Return(Return model, string submitBtn)
        {
            ModelState.Clear();

            switch (submitBtn)
            {
                case "Allocate":
                    if (model.CurrentLine == null)
                    {
                        AddError("Nie wybrano pozycji");
                        break;
                    }
                    else
                    {
                        // ProductQty travels as planQty, so Allocate gets the quantity under the
                        // same name it receives from Move.
                        return RedirectToAction("Allocate", new
                        {
                            scheduleId = model.ScheduleId,
                            bomLineId = model.BomLineId,
                            planQty = model.ProductQty,
                            parentModel = typeof(Return),
                            returnUrl = UrlHelper.Action("Return", new
                            {
                                scheduleId = model.ScheduleId,
                                bomLineId = model.BomLineId,
                                productQty = model.ProductQty,
                                doNotClear = true,
                                description = model.Description
                            })
                        });
                    }
                case "Fifo":
                    if (model.CurrentLine == null)
                    {
                        AddError("Nie wybrano pozycji");
                        break;
                    }
                    else
                    {
                        model.Fifo();
                        var moveModel = new TaskForm(this).Return(model);
                        return View("Register", moveModel);
                    }
                case "Zmień":
                    model.EditPlanQty = true;
                    var changeModel = new TaskForm(this).Return(model);
                    return View("Register", changeModel);
                // Confirming saves at once, with no separate Validate step or warning round trip
                // as in Move.
                case "Potwierdź":
                    var result = HmSystemExtensions.InvokeInTransaction(model.Save);
                    if (result.Succeed)
                    {
                        return RedirectToAction("Details", "Task", new { scheduleId = model.ScheduleId, info = result.ToString() });
                    }
                    AddErrors(result);
                    break;
            }

            var outputModel = new TaskForm(this).Return(model);
            return View("Register", outputModel);
        }

        /// <summary>
        /// No ClearLots here. SetLotItems is called after the store shortcut and descriptions are
        /// set.
        /// </summary>
        public ActionResult Issue(TaskList model, string inputStoreShortcut = null, string inputDescription = null, string outputDescription = null)
        {
            var issue = new Issue(model.Schedule)
            {
                InputStoreShortcut = inputStoreShortcut,
                InputDescription = inputDescription,
                OutputDescription = outputDescription
            };
            issue.SetLotItems();

            return View("Register", new TaskForm(this).Issue(issue));
        }

        [HttpPost]
        public ActionResult Issue([ModelBinder(typeof(UserContextModelBinder))] Issue model, string submitBtn)
        {
            ModelState.Clear();

            // The form is built before the switch; its Validate runs first, and Save runs only if
            // validation succeeds. result is then reused, so a failure from either step is
            // reported the same way.
            var form = new TaskForm(this).Issue(model);

            switch (submitBtn)
            {
                case "Potwierdź":
                    var result = form.Validate();
                    if (result.Succeed)
                    {
                        result = HmSystemExtensions.InvokeInTransaction(model.Save);
                    }
                    if (result.Fail)
                    {
                        AddErrors(result);
                    }
                    else
                    {
                        return RedirectToAction("Details", "Task", new { scheduleId = model.ScheduleId, info = result.ToString() });
                    }
                    break;
                // "Lista" shows the lot list for the same schedule.
                case "Lista":
                    return RedirectToAction("LotList", "Task", new {scheduleId = model.ScheduleId});
            }

            return View("Register", form);
        }

        /// <summary>
        /// The Details page of this schedule becomes the return target after registration.
        /// </summary>
        public ActionResult Register(TaskList model)
        {
            return RedirectToRegister(new TaskForm(this).Details(model), UrlHelper.Action("Details", new { scheduleId = model.ScheduleId }));
        }

        /// <summary>
        /// Registration needs the RCP labor mode setting; without it the error is shown on the
        /// given form. The employee is the last staff id from TimeSheetData if there is one,
        /// otherwise the current user's BusEmployeeId. For example, staff ids [3, 7] give 7.
        /// </summary>
        private ActionResult RedirectToRegister(Form<TaskList> form, string returnUrl)
        {
            if (!Settings.Instance.IsRcpLaborMode)
            {
                AddError("Brak możliowść rejestracji czynności produkcyjnych. Włącz możliwość w Ustawienia\\Parametry\\Rejestracja czasu pracy\\Metoda rejestracji.");
                return View("Register", form);
            }
            var ids = new TimeSheetData().StaffIds;

            var workerBusEmployeeId = ids.Any() ? ids.LastOrDefault() : User.BusEmployeeId();
            var scheduleId = form.Model.ScheduleId;
            // The current device's machine wins; the schedule's machine is used when there is no
            // current device or it gives null.
            var machineId = Device.Current?.MachineId ?? form.Model.Schedule.MachineId;
            // ZeroId means no employee is known, so the user must pick one first. Otherwise
            // AddEmployeePost is called directly, with the same id as both busEmployeeId and
            // idArr.
            if (workerBusEmployeeId == DbObject.ZeroId)
            {
                // Przejdź do formularza wybru pracownika, następnie przejdź do rejestracji
                return RedirectToAction("AddEmployee", "TimeRegistration", new
                {
                    scheduleId = scheduleId,
                    machineId = machineId,
                    returnUrl = returnUrl
                });
            }
            else
            {
                // Przejdź bezpośrednio do rejestracji pracy
                return RedirectToAction("AddEmployeePost", "TimeRegistration", new
                {
                    busEmployeeId = workerBusEmployeeId, idArr = workerBusEmployeeId,
                    scheduleId = scheduleId,
                    machineId = machineId,
                    returnUrl = returnUrl
                });
            }
        }

        public ActionResult Allocate(AllocateLot model)
        {
            return View("Register", new TaskForm(this).AllocateLot(model));
        }

        [HttpPost]
        public ActionResult Allocate(AllocateLot model, string submitBtn)
        {
            ModelState.Clear();

            switch (submitBtn)
            {
                case "AllocateLot":
                    model.Allocate();
                    return View("Register", new TaskForm(this).AllocateLot(model));
                default:
                    if (Url.IsLocalUrl(model.ReturnUrl))
                    {
                        return Redirect(model.ReturnUrl);
                    }
                    return RedirectToAction("Index");
            }
        }

        /// <summary>
        /// doNotClear has the same role as in Move: it keeps lots chosen before a round trip.
        /// </summary>
        public ActionResult Close(TaskList model, bool doNotClear = false, string outputDescription = null)
        {
            if (!doNotClear)
            {
                model.ClearLots();
            }

            var close = new Close(model.Schedule) { OutputDescription = outputDescription };

            return View("Register", new TaskForm(this).Close(close));
        }

        [HttpPost]
        public ActionResult Close(Close model, string submitBtn)
        {
            ModelState.Clear();

            var form = new TaskForm(this).Close(model);

            switch (submitBtn)
            {
                case "Potwierdź":
                    var result = form.Validate();
                    if (result.ErrorsAndWarnings.Any())
                    {
                        if (result.Fail)
                        {
                            AddErrors(result);
                        }
                        else
                        {
                            TempData["Warn"] = string.Join(", ", result.Warnings);
                        }
                    }
                    else
                    {
                        return CloseResult(model);
                    }

                    break;
                case "OK":
                    return CloseResult(model);
            }

            return View("Register", form);
        }

        /// <summary>
        /// Same result handling as MoveResult, but for closing: success goes to Details with the
        /// result text, failure rebuilds the close form.
        /// </summary>
        private ActionResult CloseResult(Close model)
        {
            var result = HmSystemExtensions.InvokeInTransaction(model.Save);
            if (result.Succeed)
            {
                return RedirectToAction("Details", "Task", new { scheduleId = model.ScheduleId, info = result.ToString() });
            }
            AddErrors(result);

            return View("Register", new TaskForm(this).Close(model));
        }

        public ActionResult Usage(TaskList model)
        {
            var usage = new Usage(model.Schedule);

            return View("Register", new TaskForm(this).Usage(usage));
        }

        [HttpPost]
        public ActionResult Usage(Usage model, string submitBtn)
        {
            ModelState.Clear();

            switch (submitBtn)
            {
                // Unlike Move and Return, no quantity is passed to Allocate for usage.
                case "Allocate":
                    if (model.CurrentLine == null)
                    {
                        AddError("Nie wybrano pozycji");
                        break;
                    }
                    else
                    {
                        return RedirectToAction("Allocate", new
                        {
                            scheduleId = model.ScheduleId,
                            bomLineId = model.BomLineId,
                            parentModel = typeof(Usage),
                            returnUrl = UrlHelper.Action("Usage", new
                            {
                                scheduleId = model.ScheduleId,
                                bomLineId = model.BomLineId,
                                doNotClear = true
                            })
                        });
                    }
                case "Fifo":
                    if (model.CurrentLine == null)
                    {
                        AddError("Nie wybrano pozycji");
                        break;
                    }
                    else
                    {
                        model.Fifo();
                        var moveModel = new TaskForm(this).Usage(model);
                        return View("Register", moveModel);
                    }
                // Confirming usage saves at once through UsageResult, without a validation step.
                case "Potwierdź":
                    return UsageResult(model);
            }

            var outputModel = new TaskForm(this).Usage(model);
            return View("Register", outputModel);
        }

        private ActionResult UsageResult(Usage model)
        {
            var result = HmSystemExtensions.InvokeInTransaction(model.Save);
            if (result.Fail)
            {
                AddErrors(result);
                var outputModel = new TaskForm(this).Usage(model);
                return View("Register", outputModel);
            }

            return RedirectToAction("Details", "Task", new { scheduleId = model.ScheduleId, info = result.ToString() });
        }

        /// <summary>
        /// Uses the same custom binder as the Issue POST, so the lot list is built from a model
        /// bound the same way.
        /// </summary>
        public ActionResult LotList([ModelBinder(typeof(UserContextModelBinder)) ]Issue model)
        {
            return View("Register", new TaskForm(this).LotList(model));
        }

        public ActionResult Date(TaskList model)
        {
            // Each call moves the filter one step through a cycle: None or All becomes Today,
            // Today becomes Overdue, and Overdue becomes All.
            switch (model.DateFilter)
            {
                case DateFilter.None:
                case DateFilter.All:
                    model.DateFilter = DateFilter.Today;
                    break;
                case DateFilter.Today:
                    model.DateFilter = DateFilter.Overdue;
                    break;
                case DateFilter.Overdue:
                    model.DateFilter = DateFilter.All;
                    break;
            }
            return RedirectToAction("Index", new {returnUrl = model.ReturnUrl, choosedUrl = model.ChoosedUrl});
        }
    }
}
