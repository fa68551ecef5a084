/*
 * Drives a step-by-step cutting wizard whose whole state lives in the posted CuttingData model.
 * Each POST moves the model back, saves it in a transaction or moves it forward; reaching the lot
 * step hands the model to the Lots action through TempData. Choosing a lot sets one label and
 * re-enters the POST path as a forward step.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using Worm;

namespace Logistyka.Web.Controllers {
  public class CuttingController : SessionController {
    public ActionResult Index(CuttingData model) {
      return View(model ?? new CuttingData());
    }

    [HttpPost]
    public ActionResult Index(CuttingData model, string submit) {
      // Validation comes only from the model's own step check, so binder errors are dropped.
      ModelState.Clear();
      switch (submit) {
      case "Wstecz":
        model.MovePrev();
        break;
      case "Zapisz":
        var result = new Func<Result>(model.Save).InvokeInTransaction(false);
        if (result.Succeed) {
          return RedirectToAction("Index");
        }
        ModelState.AddModelError("error", String.Join(" ", result.Errors));
        break;
      default:
        model.MoveNext();
        if (model.IsValid && model.CurrentStep == CuttingData.LotStepNo) {
          TempData["CuttingData"] = model;
          // TempData carries the model because the redirect alone may not bring the whole object
          // across.
          return RedirectToAction("Lots", new {model = model, choosed = false});
        }
        break;
      }

      if (!model.IsValid) {
        ModelState.AddModelError("error", model.StepError);
      }
      return View("Index", model);
    }

    public ActionResult Lots(CuttingData model, bool? choosed) {
      // Falls back to the model stored in TempData by the forward step when binding yields none.
      model = model ?? TempData["CuttingData"] as CuttingData;
      if (choosed == true) {
        model.LabelQty = 1;
        return RedirectToAction("IndexPost", model);
      }

      return View(model);
    }

    public ActionResult IndexPost(CuttingData model) {
      // "Dalej" matches no case, so it takes the default branch and advances one step.
      return Index(model, "Dalej");
    }
  }
}
