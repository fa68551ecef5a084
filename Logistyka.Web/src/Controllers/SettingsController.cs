/*
 * Administration pages for logistics settings, open only with view rights on the LogisticSettings
 * permission. The Documents POST maps numeric ids from a form onto document definitions, relation
 * definitions and stores held in Settings. Location actions list, edit, create and delete Location
 * records, redirecting back to the list on success. The Parameters page shows one tab at a time
 * through IndexPartial. Each tab's form action redirects back to Parameters with its tab key and
 * the pressed button, where "Zapisz" saves Settings.Instance and "Restart" shows a message after
 * RestartApp.
 */
namespace Logistyka.Web.Controllers;

using System.Web.Mvc;

using Hydra.Enova;

using Logistyka.Web.Models;

using Lorvirix.Manufacture.Location;

using Worm;

using Ext = Logistyka.Web.Extensions;
using Location = Lorvirix.Manufacture.Location.Location;

[AuthorizeAccess(Lorvirix.Manufacture.Business.Permission.LogisticSettings, Worm.Authentication.AccessRights.View)]
public class SettingsController : SessionController
{
    /// <summary>
    /// The controller's index simply redirects to the Documents page.
    /// </summary>
    public ActionResult Index()
    {
        return this.RedirectToAction("Documents");
    }

    public ActionResult Documents()
    {
        return this.View();
    }

    /// <summary>
    /// Every id defaults to 0, and a setting changes only when its id is positive, so fields left
    /// empty or zero keep their current values. For example, posting only itodd=5 changes just
    /// IssueToOrderDocumentDef, to the definition with id 5.
    /// </summary>
    [System.Web.Mvc.HttpPost]
    public ActionResult Documents(
        int itodd = 0, int iitodd = 0, int lipdd = 0, int lipdsd = 0, int limdd = 0, int limdsd = 0, int dlst = 0, int ssst = 0,
        int elodd = 0, int elidd = 0, int mmodd = 0, int jrwdd = 0, int jzrwdd = 0, int jrwrd = 0, int jzrwst = 0, int jzrwrd = 0,
        int csrwdd = 0, int cidd = 0, int cird = 0, int cist = 0, int crwdd = 0, int crwrd = 0, int crwst = 0,
        int cipdd = 0, int cipst = 0,
        int ci2st = 0, int rtodd = 0, string cisfd = null)
    {
        if (rtodd > 0)
        {
            Settings.RezToOrderDocumentDef = DbObject<DocumentDef>.Get(rtodd);
        }

        if (itodd > 0)
        {
            Settings.IssueToOrderDocumentDef = DbObject<DocumentDef>.Get(itodd);
        }

        if (iitodd > 0)
        {
            Settings.InternalIssueToOrderDocumentDef = DbObject<DocumentDef>.Get(iitodd);
        }

        if (mmodd > 0)
        {
            Settings.MMToOrderDocumentDef = DbObject<DocumentDef>.Get(mmodd);
        }

        if (lipdd > 0)
        {
            Settings.LocationInPlusDocumentDef = DbObject<DocumentDef>.Get(lipdd);
        }

        // These settings take relation definitions, loaded as RelationDef instead of DocumentDef.
        if (jrwrd > 0)
        {
            Settings.ValsazaIssueRelationDocumentDef = DbObject<RelationDef>.Get(jrwrd);
        }

        if (jzrwrd > 0)
        {
            Settings.ValsazaUsableIssueRelationDocumentDef = DbObject<RelationDef>.Get(jzrwrd);
        }

        if (cird > 0)
        {
            Settings.PrirorenInputRelationDocumentDef = DbObject<RelationDef>.Get(cird);
        }

        if (crwrd > 0)
        {
            Settings.PrirorenIssueRelationDocumentDef = DbObject<RelationDef>.Get(crwrd);
        }

        if (limdd > 0)
        {
            Settings.LocationInMinusDocumentDef = DbObject<DocumentDef>.Get(limdd);
        }

        if (lipdsd > 0)
        {
            Settings.LocationInPlusDocumentSeriesDef = DbObject<DocumentDef>.Get(lipdsd);
        }

        if (limdsd > 0)
        {
            Settings.LocationInMinusDocumentSeriesDef = DbObject<DocumentDef>.Get(limdsd);
        }

        // Store settings are loaded as Store objects by the same positive-id rule.
        if (dlst > 0)
        {
            Settings.DefaultLocationStore = DbObject<Store>.Get(dlst);
        }

        if (ssst > 0)
        {
            Settings.ScrapStore = DbObject<Store>.Get(ssst);
        }

        if (elodd > 0)
        {
            Settings.EndLotOutDocumentDef = DbObject<DocumentDef>.Get(elodd);
        }

        if (elidd > 0)
        {
            Settings.EndLotInDocumentDef = DbObject<DocumentDef>.Get(elidd);
        }

        if (jrwdd > 0)
        {
            Settings.ValsazaIssueDocumentDef = DbObject<DocumentDef>.Get(jrwdd);
        }

        if (jzrwdd > 0)
        {
            Settings.ValsazaUsableIssueDocumentDef = DbObject<DocumentDef>.Get(jzrwdd);
        }

        if (jzrwst > 0)
        {
            Settings.ValsazaUsableStore = DbObject<Store>.Get(jzrwst);
        }

        if (cidd > 0)
        {
            Settings.PrirorenInputDocumentDef = DbObject<DocumentDef>.Get(cidd);
        }

        if (cist > 0)
        {
            Settings.PrirorenInputStore = DbObject<Store>.Get(cist);
        }

        // The only string setting is replaced only by a non-empty value. A null or empty cisfd
        // leaves the previous value.
        if (!string.IsNullOrEmpty(cisfd))
        {
            Settings.PrirorenInputStoreFDef = cisfd;
        }

        if (ci2st > 0)
        {
            Settings.PrirorenInputSecondStore = DbObject<Store>.Get(ci2st);
        }

        if (crwdd > 0)
        {
            Settings.PrirorenIssueDocumentDef = DbObject<DocumentDef>.Get(crwdd);
        }

        if (crwst > 0)
        {
            Settings.PrirorenIssueStore = DbObject<Store>.Get(crwst);
        }

        if (cipdd > 0)
        {
            Settings.PrirorenInputPaintDocumentDef = DbObject<DocumentDef>.Get(cipdd);
        }

        if (cipst > 0)
        {
            Settings.PrirorenInputPaintStore = DbObject<Store>.Get(cipst);
        }

        // The same view is rendered again, without a model, after the assignments.
        return this.View();
    }

    public ActionResult Locations()
    {
        return this.View(DbObject<Location>.All().Load());
    }

    public ActionResult LocationDetails(int? locationId)
    {
        // A null id is passed straight to GetOrCreate. LocationCreate reaches this action with
        // DbObject.ZeroId.
        var location = DbObject<Location>.GetOrCreate(locationId);
        return this.View(location);
    }

    /// <summary>
    /// All posted fields overwrite the location's values. EntityId is set from machineId only for
    /// the Machine type, so other types keep their previous EntityId.
    /// </summary>
    [System.Web.Mvc.HttpPost]
    public ActionResult LocationDetails(int locationId, string shortcut, int storeId, StockIssueType stockType, LocationType type, int? machineId, bool isDisabled)
    {
        var location = DbObject<Location>.GetOrCreate(locationId);
        location.Shortcut = shortcut;
        location.StoreId = storeId;
        location.IsDisabled = isDisabled;
        location.StockType = stockType;
        location.Type = type;
        if (location.Type == LocationType.Machine)
        {
            location.EntityId = machineId;
        }

        // A successful save goes back to the list. A failed save shows the edited, unsaved
        // location again with the error.
        var result = location.Save();
        if (result.Succeed)
        {
            return this.RedirectToAction("Locations");
        }
        else
        {
            this.ModelState.AddModelError("error", result.ToString());
            return this.View(location);
        }
    }

    public ActionResult LocationCreate()
    {
        return this.RedirectToAction("LocationDetails", "Settings", new { locationId = DbObject.ZeroId });
    }

    public ActionResult LocationDelete(int locationId)
    {
        // A failed delete shows the full list with the error. Success redirects to the Locations
        // list.
        var result = DbObject<Location>.Get(locationId).Delete();
        if (result.Fail)
        {
            this.ModelState.AddModelError("error", result.ToString());
            return this.View("Locations", DbObject<Location>.All().Load());
        }
        else
        {
            return this.RedirectToAction("Locations", DbObject<Location>.All().Load());
        }
    }

    public ActionResult Parameters(string page = "Database", bool partial = false, string operation = null)
    {
        // Partial or AJAX requests get only the tab content. The default page "Database" has no
        // case in IndexPartial, so it renders the "_General" partial.
        if (partial || this.Request.IsAjaxRequest())
        {
            return this.IndexPartial(page);
        }

        if (operation != null)
        {
            switch (operation)
            {
                case "Zapisz":
                    // Saves the shared Settings.Instance. On failure the message ends with the
                    // result text.
                    var result = Settings.Instance.Save(true);
                    this.ViewBag.Message = result.Succeed ? "Ustawienia witryny zostały zapisane." : "Nie udało się zapisać ustawień. " + result;
                    break;
                // "Restart" only sets the confirmation text. The unload itself happens in
                // RestartApp before its redirect.
                case "Restart":
                    this.ViewBag.Message = "Aplikacja została uruchomiona ponownie";
                    break;
            }
        }

        return this.View("Parameters", Settings.Instance);
    }

    /// <summary>
    /// Maps a tab key to its partial view over Settings.Instance, and some names differ: "Valsaza"
    /// uses "_Jamob", and "Priroren" uses "_Campaign". Any unknown or missing key falls back to
    /// "_General".
    /// </summary>
    public ActionResult IndexPartial(string page = "General")
    {
        switch (page)
        {
            case "Prefix":
                return this.PartialView("_Prefix", Settings.Instance);

            case "Enova":
                return this.PartialView("_Enova", Settings.Instance);

            case "Document":
                return this.PartialView("_Document", Settings.Instance);

            case "Issue":
                return this.PartialView("_Issue", Settings.Instance);

            case "Rcp":
                return this.PartialView("_Rcp", Settings.Instance);

            case "MachineCrash":
                return this.PartialView("_MachineCrash", Settings.Instance);

            case "Location":
                return this.PartialView("_Location", Settings.Instance);

            case "Valsaza":
                return this.PartialView("_Jamob", Settings.Instance);

            case "Package":
                return this.PartialView("_Package", Settings.Instance);

            case "Priroren":
                return this.PartialView("_Campaign", Settings.Instance);

            case "Checkout":
                return this.PartialView("_Checkout", Settings.Instance);

            case "DigitalPrint":
                return this.PartialView("_DigitalPrint", Settings.Instance);

            case "Task":
                return this.PartialView("_Task", Settings.Instance);
        }

        return this.PartialView("_General", Settings.Instance);
    }

    public ActionResult RestartApp()
    {
        // Unloading the application domain restarts the application on its next request. The
        // redirect then shows the restart message on the General tab.
        System.Web.HttpRuntime.UnloadAppDomain();
        return this.RedirectToAction("Parameters", new { page = "General", operation = "Restart" });
    }

    public ActionResult Enova(Settings sett, string submitBtn)
    {
        // Each tab action only redirects to Parameters with its tab key and the pressed button as
        // operation. The save itself happens there, on Settings.Instance.
        return this.RedirectToAction("Parameters", new { page = "Enova", operation = submitBtn });
    }

    public ActionResult Prefix(Settings sett, string submitBtn)
    {
        return this.RedirectToAction("Parameters", new { page = "Prefix", operation = submitBtn });
    }

    public ActionResult General(Settings sett, string submitBtn)
    {
        return this.RedirectToAction("Parameters", new { page = "General", operation = submitBtn });
    }

    public ActionResult MachineCrash(Settings sett, string submitBtn)
    {
        return this.RedirectToAction("Parameters", new { page = "MachineCrash", operation = submitBtn });
    }

    public ActionResult Rcp(Settings sett, string submitBtn)
    {
        return this.RedirectToAction("Parameters", new { page = "Rcp", operation = submitBtn });
    }

    /// <summary>
    /// The action name and its tab key differ here: LocationSettings maps to "Location".
    /// </summary>
    public ActionResult LocationSettings(Settings sett, string submitBtn)
    {
        return this.RedirectToAction("Parameters", new { page = "Location", operation = submitBtn });
    }

    /// <summary>
    /// Packge maps to the "Package" tab key.
    /// </summary>
    public ActionResult Packge(Settings sett, string submitBtn)
    {
        return this.RedirectToAction("Parameters", new { page = "Package", operation = submitBtn });
    }

    public ActionResult Valsaza(Settings sett, string submitBtn)
    {
        return this.RedirectToAction("Parameters", new { page = "Valsaza", operation = submitBtn });
    }

    /// <summary>
    /// Campaign maps to the "Priroren" tab key, which IndexPartial renders with "_Campaign".
    /// </summary>
    public ActionResult Campaign(Settings sett, string submitBtn)
    {
        return this.RedirectToAction("Parameters", new { page = "Priroren", operation = submitBtn });
    }

    public ActionResult Checkout(Settings sett, string submitBtn)
    {
        return this.RedirectToAction("Parameters", new { page = "Checkout", operation = submitBtn });
    }

    public ActionResult Issue(Settings sett, string submitBtn)
    {
        return this.RedirectToAction("Parameters", new { page = "Issue", operation = submitBtn });
    }

    public ActionResult Document(Settings sett, string submitBtn)
    {
        return this.RedirectToAction("Parameters", new { page = "Document", operation = submitBtn });
    }

    public ActionResult DigitalPrint(Settings sett, string submitBtn)
    {
        return this.RedirectToAction("Parameters", new { page = "DigitalPrint", operation = submitBtn });
    }

    public ActionResult Task(Settings sett, string submitBtn)
    {
        return this.RedirectToAction("Parameters", new { page = "Task", operation = submitBtn });
    }
}
