/*
 * Drives multi-step scanner forms for adding and moving locations, reporting broken parts, LIFO
 * moves, and location and lot lookups. Each wizard has a GET that renders the bound model and a
 * POST that reads the pressed submit button. "Wstecz" calls MovePrev, "Zapisz" calls Save, and any
 * other value, or none, calls MoveNext. A successful save redirects to a fresh form or Home. A
 * failed save, or an invalid step after moving, puts the model's error message under the "error"
 * key and re-renders the same step.
 */
using System.Linq;
using System.Web.Mvc;
using Hydra.Core;
using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using Lorvirix.Manufacture.Location;
using Worm;

namespace Logistyka.Web.Controllers
{
    [AuthorizeAccess]
    public class LocationController : SessionController
    {
        public ActionResult Add(CreateLocationData model)
        {
            // On step 3 SetQuantity is called before rendering, so that step is shown with its
            // quantity already filled in.
            if (model.CurrentStep == 3)
                model.SetQuantity();

            return View(model);
        }

        [HttpPost]
        public ActionResult Add(CreateLocationData model, string submit)
        {
            // HTML helpers prefer posted ModelState values over model values, so clearing them
            // lets the view show the model as the step change leaves it.
            ModelState.Clear();

            if (submit != null)
                switch (submit)
                {
                    case "Wstecz":
                        model.MovePrev();
                        break;
                    case "Zapisz":
                        var result = model.Save();
                        // Redirecting to the GET after a successful save shows an empty wizard,
                        // and a browser refresh does not post the save again.
                        if (result.Succeed)
                            return RedirectToAction("Add", "Location");
                        // The result's text becomes the error message, and the model is
                        // re-rendered on the same step so the user can correct it.
                        ModelState.AddModelError("error", result.ToString());
                        return View(model);
                    default:
                        model.MoveNext();
                        break;
                }
            else
                model.MoveNext();

            // Validity is checked after the step move, so StepError describes the step that is now
            // current.
            if (!model.IsValid)
                ModelState.AddModelError("error", model.StepError);

            return View(model);
        }

        public ActionResult Move(MoveLocationData model)
        {
            return View(model);
        }

        [HttpPost]
        public ActionResult Move(MoveLocationData model, string submit)
        {
            ModelState.Clear();

            if (submit != null)
                switch (submit)
                {
                    case "Wstecz":
                        model.MovePrev();
                        break;
                    case "Zapisz":
                        var result = model.Save();
                        if (result.Succeed)
                            return RedirectToAction("Move", "Location");
                        ModelState.AddModelError("error", result.ToString());
                        return View(model);
                    // Skip advances only from step 5, by changing CurrentStep directly instead of
                    // calling MoveNext; on any other step it leaves the step unchanged.
                    case "Skip":
                        if (model.CurrentStep == 5)
                            model.CurrentStep += 1;
                        break;
                    default:
                        model.MoveNext();
                        break;
                }
            else
                model.MoveNext();

            if (!model.IsValid)
                ModelState.AddModelError("error", model.StepError);

            return View(model);
        }

        public ActionResult BrokenPart(BrokenPartData model)
        {
            return View(model);
        }

        [HttpPost]
        public ActionResult BrokenPart(BrokenPartData model, string submit)
        {
            ModelState.Clear();

            if (submit != null)
                switch (submit)
                {
                    case "Wstecz":
                        model.MovePrev();
                        break;
                    case "Zapisz":
                        // Here Save runs through InvokeInTransaction with true, while MoveLifo
                        // passes false. On success this wizard returns to Home instead of
                        // restarting.
                        var result = HmSystemExtensions.InvokeInTransaction(model.Save, true);
                        if (result.Succeed)
                            return RedirectToAction("Index", "Home");
                        ModelState.AddModelError("error", result.ToString());
                        return View(model);
                    default:
                        model.MoveNext();
                        break;
                }
            else
                model.MoveNext();

            if (!model.IsValid)
                ModelState.AddModelError("error", model.StepError);

            return View(model);
        }

        public ActionResult Info()
        {
            return View(new LocationInfo());
        }

        [HttpPost]
        public ActionResult Info(int? locationId, string scanedCode)
        {
            // GetOrCreate with an id that matches no stored location, or with null, yields a new
            // location, which is how a bad scan is detected.
            var location = Location.GetOrCreate(locationId);

            if (location.IsNew)
                ModelState.AddModelError("error", "Błędny kod lokalizacji: " + scanedCode);

            // The view is rendered even after the error, built from whatever location GetOrCreate
            // returned.
            var info = new LocationInfo(location);

            return View(info);
        }

        public ActionResult PartInfo(LotData model)
        {
            return View(model);
        }

        [HttpPost]
        public ActionResult PartInfo(LotData model, string submit)
        {
            // Unlike the wizards, ModelState is not cleared here, so posted values still take
            // precedence in the view.
            if (model.Lot.IsNew)
                ModelState.AddModelError("error", "Błędny kod partii: " + model.CleanLotShortcut);
            else
            {
                var articles = model.Articles;
                // When the lot holds exactly one article, it is preselected. With zero or several,
                // ArticleId is left as posted.
                if (articles.Count == 1)
                    model.ArticleId = articles.FirstOrDefault().Id;
            }
            return View(model);
        }

        public ActionResult MoveLifo(MoveLifoData model)
        {
            return View(model);
        }

        [HttpPost]
        public ActionResult MoveLifo(MoveLifoData model, string submit)
        {
            ModelState.Clear();

            if (submit != null)
                switch (submit)
                {
                    case "Wstecz":
                        model.MovePrev();
                        break;
                    case "Zapisz":
                        var result = HmSystemExtensions.InvokeInTransaction(model.Save, false);
                        if (result.Succeed)
                            return RedirectToAction("MoveLifo", "Location");
                        ModelState.AddModelError("error", result.ToString());
                        return View(model);
                    default:
                        model.MoveNext();
                        break;
                }
            else
                model.MoveNext();

            if (!model.IsValid)
                ModelState.AddModelError("error", model.StepError);

            // The view name is explicit because ChooseLot calls this method too; without it, MVC
            // would look for a view named after the ChooseLot route action.
            return View("MoveLifo", model);
        }

        public ActionResult ChooseLot(int currentStep, int sourceId, int stockId)
        {
            // Builds a model at step 2 with the chosen source and stock, then posts "Dalej". That
            // value falls into the default branch, so MoveNext runs from step 2 exactly as if the
            // user had pressed the next button.
            return MoveLifo(new MoveLifoData
            {
                CurrentStep = 2,
                SourceId = sourceId,
                StockId = stockId
            }, "Dalej");
        }
    }
}
