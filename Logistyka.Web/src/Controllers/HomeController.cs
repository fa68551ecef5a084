/*
 * Serves the start menu and its submenus to logged-in users. Index skips the main menu when device
 * configurations are on, the device grants exactly one module, and that module has no
 * NoSubMenuAttribute; in that case it redirects to that module's submenu.
 */
using System.Linq;
using System.Web.Mvc;
using Logistyka.Web.Models;
using Worm;
using Worm.Ui.Core;
using Logistyka.Web.Extensions;

namespace Logistyka.Web.Controllers
{
    [AuthorizeAccess]
    public class HomeController : SessionController
    {
        public ActionResult Index()
        {
            var userModules = DeviceConfig.Current.UserModules.GetFlags().ToArray();

            if (Settings.Instance.UseDeviceConfigurations && userModules.Length == 1 &&
                ((Modules) userModules.First()).GetAttribute<NoSubMenuAttribute>() == null)
            {
                // The category is the device's only module flag, so Submenu receives it as a
                // Modules value.
                return RedirectToAction("Submenu",
                    new {category = userModules.FirstOrDefault()});
            }

            return View("Index");
        }

        public ActionResult Submenu(Modules category)
        {
            return View(category);
        }


        public ActionResult About()
        {
            return View();
        }
    }
}
