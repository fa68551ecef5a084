/*
 * Lets operators create or change serial records through scan-driven, multi-step models. Index
 * lists the lines of every work order that is in production. Create and Change share one dispatch
 * on the posted button. "Wstecz" steps back, "Zapisz" saves, "Clear" asks for confirmation, and
 * "Tak" blanks the current value. Any other button, or none, applies the scanned code and moves
 * on. Both posts bind through DictionaryModelBinder and clear ModelState so that the view shows
 * the model's own values.
 */
namespace Logistyka.Web.Controllers
{
    using System.Linq;
    using System.Web.Mvc;
    using Logistyka.Web.Models;
    using Lorvirix.Manufacture.Business;
    using Worm;

    public class SerialController : SessionController
    {
        public ActionResult Index()
        {
            // Lines come from every work order in production, flattened into one array.
            WorkOrderLine[] wols =
                DbObject<WorkOrder>.Where(wo => wo.WorkOrderState == WorkOrderStateEnum.InProduction).Load()
                    .SelectMany(wo => wo.Lines).ToArray();
            return View(wols);
        }

        public ActionResult Create(int wolId)
        {
            return View(new CreateSerialData(wolId));
        }

        [HttpPost]
        public ActionResult Create([ModelBinder(typeof(DictionaryModelBinder))] CreateSerialData model,
            string scanedCode, string submit)
        {
            ModelState.Clear();
            if (submit != null)
            {
                switch (submit)
                {
                    // "Nie" answers the clear dialog by changing nothing and re-rendering the
                    // current step.
                    case "Nie":
                        break;
                    case "Wstecz":
                        model.MovePrev();
                        break;
                    case "Zapisz":
                        Result r = model.Save();
                        // After a successful save, a fresh model for the same work order line is
                        // shown so that the next serial can be entered straight away.
                        if (r.Succeed) return View(new CreateSerialData(model.WorkOrderLine.Id));
                        AddError(r.ToString());
                        break;
                    case "Clear":
                        // Clearing is not done here; only the confirmation question is set, and
                        // the "Tak" answer does the clearing.
                        model.DialogMsg = "Czy na pewno wyczyścić wartość?";
                        break;
                    case "Tak":
                        model.SetProperty("");
                        break;
                    default:
                        // A blank scan keeps the current value but still advances the step.
                        if (!string.IsNullOrWhiteSpace(scanedCode))
                            model.SetProperty(scanedCode);

                        model.MoveNext();
                        break;
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(scanedCode))
                    model.SetProperty(scanedCode);

                model.MoveNext();
            }

            // Every path that reaches this point reports the model's step error when validation
            // fails.
            if (!model.IsValid) AddError(model.StepError);

            return View(model);
        }

        public ActionResult Change()
        {
            return View(new ChangeSerialData());
        }

        [HttpPost]
        public ActionResult Change([ModelBinder(typeof(DictionaryModelBinder))] ChangeSerialData model,
            string scanedCode, string submit)
        {
            ModelState.Clear();
            if (submit != null)
            {
                switch (submit)
                {
                    case "Nie":
                        break;
                    case "Wstecz":
                        model.MovePrev();
                        break;
                    case "Zapisz":
                        Result r = model.Save();
                        // After a successful change the wizard restarts from an empty model.
                        if (r.Succeed) return View(new ChangeSerialData());
                        AddError(r.ToString());
                        break;
                    case "Clear":
                        model.DialogMsg = "Czy na pewno wyczyścić wartość?";
                        break;
                    case "Tak":
                        model.SetProperty("");
                        break;
                    default:
                        // On step 1 the scan goes to SetMac, even when blank; later steps ignore
                        // blank scans, as in Create.
                        if (model.CurrentStep == 1)
                        {
                            model.SetMac(scanedCode);
                        }
                        else if (!string.IsNullOrWhiteSpace(scanedCode))
                            model.SetProperty(scanedCode);

                        model.MoveNext();
                        break;
                }
            }
            else
            {
                // The no-button path repeats the default branch so that pressing Enter on a scan
                // behaves like the next button.
                if (model.CurrentStep == 1)
                {
                    model.SetMac(scanedCode);
                }
                else if (!string.IsNullOrWhiteSpace(scanedCode))
                    model.SetProperty(scanedCode);

                model.MoveNext();
            }

            if (!model.IsValid) AddError(model.StepError);

            return View(model);
        }
    }
}
