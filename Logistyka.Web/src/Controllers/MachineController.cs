/*
 * Runs the machine-failure workflow: a step-by-step crash report, a machine list and a per-machine
 * state screen where staff move a crash event through its states. CrashReport posts rebuild a
 * CrashReportData from the posted step and values, then step back, save or step forward depending
 * on the button pressed. MachinesState reads the machine's state and either accepts the crash,
 * finishes it or confirms it, checking the caller's role first. Machines and CrashReasons call the
 * CrashReport post overload directly so that a wizard can start at a given step. The
 * "temporaryLogged" cookie marks a session that is logged out once the report is left or saved.
 */
namespace Logistyka.Web.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;
    using Logistyka.Web.Extensions;
    using Logistyka.Web.Models;
    using Logistyka.Web.ViewModel;
    using Lorvirix.Manufacture.Business;
    using Worm;
    using MachineState = Logistyka.Web.Models.MachineState;

    public class MachineController : SessionController
    {
        public ActionResult CrashReport()
        {
            var model = new CrashReportData();
            return View(model);
        }

        [HttpPost]
        public ActionResult CrashReport(int currentStep, string submit = null, int? machineId = null,
            string reason = null, string scanedCode = null)
        {
            // Clearing ModelState makes the view render the rebuilt model's values rather than the
            // posted ones, which would otherwise win in MVC HTML helpers after a step change.
            ModelState.Clear();
            var model = new CrashReportData(currentStep, machineId, reason, scanedCode);
            if (submit != null)
            {
                switch (submit)
                {
                    case "Wstecz":
                        // "Wstecz" on step 1 leaves the wizard instead of stepping back.
                        if (currentStep == 1)
                        {
                            // A temporary login exists only for the report, so it is ended here
                            // rather than returning to Home.
                            if (CookieHelper.GetValue<bool>("temporaryLogged")) return LogOutTemporaryUser();

                            return RedirectToAction("Index", "Home");
                        }
                        model.MovePrev();
                        break;
                    case "Zapisz":
                        // On a failed save the error is shown and the same step is rendered again.
                        Result r = model.Save();
                        if (r.Succeed)
                        {
                            if (CookieHelper.GetValue<bool>("temporaryLogged")) return LogOutTemporaryUser();

                            return RedirectToAction("Index", "Home");
                        }
                        AddError(r.ToString());
                        break;
                    default:
                        model.MoveNext();
                        break;
                }
            }
            else model.MoveNext();

            if (!model.IsValid) AddError(model.StepError);
            // The view name is given explicitly because Machines and CrashReasons also call this
            // method, and MVC would otherwise look for a view named after their action.
            return View("CrashReport", model);
        }

        private ActionResult LogOutTemporaryUser()
        {
            // The flag is reset before logging out so that a later login is not treated as
            // temporary.
            CookieHelper.SetValue("temporaryLogged", false);
            return RedirectToAction("LogOut", "Account");
        }

        public ActionResult Machines(int? machineId = null)
        {
            if (!machineId.HasValue)
                return View(DbObject<Machine>.All().OrderBy(m => m.WorkCenterId).OrderBy(m => m.Shortcut).Load());

            // The wizard starts at step 1 with the machine preselected; because submit is null,
            // the call runs MoveNext and the report opens one step further.
            return this.CrashReport(1, machineId: machineId);
        }

        public ActionResult MachinesState(int? machineId = null, int? employeeId = null, string failureReason = null)
        {
            // Without the event definition named in settings, no crash state can be read, so an
            // empty list and a null machine id are shown together with the error.
            if (MachineStateData.EventDef == null)
            {
                AddError("Brak zdefiniowanego w UP wzorca zdarzenia o kodzie:'" +
                         Settings.Instance.CrashReportEvent + "'");
                var mlTest = new List<MachineStateData>();
                int? IdTest = null;
                return View(Tuple.Create(mlTest, IdTest));
            }

            List<MachineStateData> ml = DbObject<Machine>.All()
                .OrderBy(m => m.WorkCenterId).OrderBy(m => m.Shortcut).Load().Select(m => new MachineStateData(m))
                .ToList();

            if (machineId.HasValue)
            {
                var machine = new MachineStateData(DbObject<Machine>.Get(machineId));
                var e = machine.CrashEvent;
                Employee employee = null;
                User user = null;
                // When no employeeId is passed, the logged-in user's employee and user records are
                // used.
                employee = DbObject<Employee>.Get(employeeId ?? User.BusEmployeeId());
                user = DbObject<User>.Get(employeeId ?? User.BusUser().Id);
                // The authentication mode decides whether the tech and supervisor roles come from
                // the employee record or from the user record.
                var isTech = Settings.UseEmployeeAuthentication ? employee.IsTech() : user.IsTech();
                var isSpv = Settings.UseEmployeeAuthentication ? employee.IsSupervisor() : user.IsSupervisor();

                switch (machine.State)
                {
                    case MachineState.Ok:
                        return RedirectToAction("LastEvents", new { machineId });
                    case MachineState.Crash:
                        if (isTech)
                        {
                            // Accepting a crash stamps both dates with the database time.
                            e.StartDate = e.FinishDate = Factory.DbNow;
                            e.Save();
                        }
                        else
                        {
                            AddError("Tylko mechanik może przyjąć awarię.");
                        }
                        break;
                    case MachineState.Accepted:
                        if (isTech)
                        {
                            e = machine.CrashEvent;
                            // For reasons listed in MachineCrashCategoryWithFailureReasons, a
                            // failure reason must be picked before finishing, so the request is
                            // redirected to the picker until failureReason arrives.
                            if (Settings.Instance.MachineCrashCategoryWithFailureReasons.Contains(e.Reason) &&
                                string.IsNullOrEmpty(failureReason))
                            {
                                return RedirectToAction("CrashFailureReasons", new { machineId });
                            }
                            e.Description = failureReason;
                            e.FinishDate = Factory.DbNow;
                            // The event time is the span from creation to finish; for example, a
                            // crash created at 10:00 and finished at 10:45 gives 45 minutes.
                            e.EventTime = e.FinishDate - e.CreatedDate.Value;
                            // Setting this flag leaves the event awaiting supervisor confirmation,
                            // which the ToConfirm branch clears.
                            e.Features[MachineStateData.ToConfirmFDef].Value = true;
                            e.Save();
                            // When descriptions are allowed, the technician is sent on to add a
                            // repair description to the same event.
                            if (Settings.Instance.MachineCrashAllowDesc)
                            {
                                return RedirectToAction("CrashDesc", new { eventId = e.Id });
                            }
                        }
                        else
                        {
                            AddError("Tylko mechanik może zakończyć awarię.");
                        }
                        break;
                    case MachineState.ToConfirm:
                        if (isSpv)
                        {
                            e.Features[MachineStateData.ToConfirmFDef].Value = false;
                            e.Save();
                        }
                        else
                        {
                            AddError("Tylko kierownik może potwierdzić usunięcie awarii, zeskanuj kod kierownika aby potwierdzić");
                        }
                        break;
                }
            }

            return View(Tuple.Create(ml, machineId));
        }

        public ActionResult LastEvents(int? machineId)
        {
            Machine machine = DbObject<Machine>.Get(machineId);
            // Falling back to ZeroId keeps the query valid when no event definition is configured.
            int eventId = MachineStateData.EventDef?.Id ?? DbObject.ZeroId;
            // The query keeps the 20 newest matching events, ordered by descending Id.
            DbSet<LaborEvent> les = DbObject<LaborEvent>.Where(le => le.MachineId == machine.Id && le.EventId == eventId)
                .OrderByDesc("Id")
                .Top(20)
                .Load();
            return View(Tuple.Create(machine, les));
        }

        public ActionResult CrashReasons(int machineId, string reason)
        {
            // With no reason chosen yet, the reason list is shown; once a reason is chosen, the
            // wizard resumes at step 2 and MoveNext advances it.
            if (string.IsNullOrWhiteSpace(reason))
            {
                return View(Tuple.Create(DbObject<Machine>.Get(machineId), Settings.MachineCrashReasons));
            }


            return this.CrashReport(2, machineId: machineId, reason: reason);
        }

        public ActionResult CrashFailureReasons(int machineId)
        {
            return View(Tuple.Create(DbObject<Machine>.Get(machineId), Settings.MachineCrashFailureReasons));
        }

        public ActionResult CrashDesc(int eventId, string desc)
        {
            LaborEvent le = DbObject<LaborEvent>.Get(eventId);
            // The first call with no description only shows the form; the post with a description
            // stores it and returns to the state screen.
            if (String.IsNullOrEmpty(desc)) return View(le);
            le.Features[MachineStateData.RepairDescFDef].SetValue(desc).Save();
            return RedirectToAction("MachinesState");
        }
    }
}
