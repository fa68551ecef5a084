/*
 * Drives the stand loading and stand issuing wizards for the logged-in employee. Both actions
 * rebuild the posted model, step back or forward on the button pressed, and save single lines with
 * "Zapisz", starting a fresh model after each line is saved. Loading ends in two stages: "Zakończ"
 * asks whether to print a stand label, and the "Tak" or "Nie" answer saves the stand in a
 * transaction. Issuing saves directly on "Zakończ".
 */
namespace Logistyka.Web.Controllers
{
    using System.Web.Mvc;
    using Logistyka.Web.Extensions;
    using Logistyka.Web.Models;
    using Worm;

    public class StandController : SessionController
    {
        public ActionResult Load()
        {
            return View(new LoadStandData(User.BusEmployeeId()));
        }

        [HttpPost]
        public ActionResult Load(LoadStandData model, string scanedCode, string submit)
        {
            ModelState.Clear();
            // The employee id comes from the session on each post rather than from the posted
            // model.
            int employeeId = User.BusEmployeeId();
            if (submit != null)
            {
                switch (submit)
                {
                    case "Wstecz":
                        model.MovePrev();
                        break;
                    case "Zapisz":
                        Result r = model.SaveLine(employeeId);
                        if (r.Succeed) return View(new LoadStandData(employeeId));
                        AddError(r.ToString());
                        break;
                    case "Zakończ":
                        // This only raises the print question; the stand is saved when the
                        // question is answered.
                        model.DialogMsg = "Czy wydrukować etykietę stojaka?";
                        break;
                    case "Tak":
                    case "Nie":
                        // Both answers save the stand; only "Tak" asks for the label, sent to the
                        // device's second printer, and success returns to the stand submenu.
                        r = HmSystemExtensions.InvokeInTransaction(() =>
                            model.Save(employeeId, submit == "Tak", DeviceConfig.Current.Printer2), false);
                        if (r.Succeed) return RedirectToAction("Submenu", "Home", new {category = Modules.Stand});
                        AddError(r.ToString());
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

            if (!model.IsValid) AddError(model.StepError);

            return View(model);
        }

        public ActionResult Issue()
        {
            return View(new IssueStandData(User.BusEmployeeId()));
        }

        [HttpPost]
        public ActionResult Issue(IssueStandData model, string scanedCode, string submit)
        {
            ModelState.Clear();
            int employeeId = User.BusEmployeeId();
            if (submit != null)
            {
                switch (submit)
                {
                    case "Wstecz":
                        model.MovePrev();
                        break;
                    case "Zapisz":
                        Result r = model.SaveLine(employeeId);
                        if (r.Succeed) return View(new IssueStandData(employeeId));
                        AddError(r.ToString());
                        break;
                    case "Zakończ":
                        // Issuing has no print question; the whole issue is saved in a transaction
                        // and a fresh model follows for the next stand.
                        r = HmSystemExtensions.InvokeInTransaction(model.Save, false);
                        if (r.Succeed) return View(new IssueStandData(employeeId));
                        AddError(r.ToString());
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

            // A failed step check shows its error on the same view, with the model still at the
            // current step.
            if (!model.IsValid) AddError(model.StepError);

            return View(model);
        }
    }
}
