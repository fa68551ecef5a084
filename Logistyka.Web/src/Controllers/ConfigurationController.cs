/*
 * Provides the MVC endpoints for named device configurations and per-user configurations. GET
 * actions load the named configuration and return a partial view for AJAX requests or a full view
 * otherwise. POST actions copy form values onto a freshly loaded configuration, save it, and
 * re-render from storage. Both device and user saves build their allowed-module flags from
 * checkbox form keys through GetAllowedModules and the shared regex. Separate actions attach or
 * detach device addresses and change a device's machine.
 */
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using Logistyka.Web.ViewModel;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Worm.Authentication;
using Worm.Settings;
using Device = Logistyka.Web.Models.Device;

namespace Logistyka.Web.Controllers
{
    /// <summary>
    /// The class-level attribute also covers actions without their own permission attribute, such
    /// as AddDevice and both Choose overloads.
    /// </summary>
    [AuthorizeAccess]
    public class ConfigurationController : SessionController
    {
        [AuthorizeAccess(Permission.ManufacturerService, AccessRights.Change | AccessRights.Option | AccessRights.ReadOnly)]
        public ActionResult Index(string name)
        {
            // An AJAX caller gets only the partial markup to insert into an existing page.
            if (Request.IsAjaxRequest())
                return PartialView(DeviceConfig.Get(name));

            return View(DeviceConfig.Get(name));
        }

        [AuthorizeAccess(Permission.ManufacturerService, AccessRights.Change | AccessRights.Option | AccessRights.ReadOnly)]
        public ActionResult Details(string name)
        {
            if (Request.IsAjaxRequest())
                return PartialView(DeviceConfig.Get(name));

            return View(DeviceConfig.Get(name));
        }

        [AuthorizeAccess(Permission.ManufacturerService, AccessRights.Change | AccessRights.Option | AccessRights.ReadOnly)]
        [HttpPost]
        public ActionResult Details(string name, string printer1, string printer2, string menuInfo, int? storeId, int? wipStoreId,
            int? defaultWorkCenterId, int? defaultMachineId, string libraAddress, bool virtualKeyboardOnly,
            string startView, int[] workCenterIds, FormCollection formData)
        {
            // Every posted value replaces the stored one, so a field left out of the form ends up
            // with its default after binding.
            var config = DeviceConfig.Get(name);
            config.Printer1 = printer1;
            config.Printer2 = printer2;
            config.MenuInfo = menuInfo;
            config.StartView = startView;
            config.Store = Store.Get(storeId);
            config.WipStore = Store.Get(wipStoreId);
            config.DefaultWorkCenter = WorkCenter.Get(defaultWorkCenterId);
            // The work-center list is rebuilt from the posted ids rather than merged with the
            // existing list.
            config.WorkCenters = WorkCenter.WhereIn(wc => wc.Id, workCenterIds).Load();
            config.DefaultMachine = Machine.Get(defaultMachineId);
            config.VirtualKeyboardOnly = virtualKeyboardOnly;
            config.LibraAddress = libraAddress;
            config.AllowedModules = GetAllowedModules(formData);
            // A failed save only adds errors and still falls through to the partial, which shows
            // the errors next to the reloaded data.
            var result = config.Save();
            if (result.Fail)
                AddErrors(result);

            // Loads again after saving so the view shows what was stored, not what was posted.
            return PartialView(DeviceConfig.Get(name));
        }

        /// <summary>
        /// Captures the text between "Device[" and "].IsChoosed" in a form key, so
        /// "Device[X].IsChoosed" yields "X". The capture is greedy and the dot before IsChoosed is
        /// unescaped.
        /// </summary>
        private static readonly Regex __choosedModuleRegex = new Regex("Device\\[(?<module>.*)\\].IsChoosed", RegexOptions.Singleline);


        [AuthorizeAccess(Permission.ManufacturerService, AccessRights.Change | AccessRights.Option | AccessRights.ReadOnly)]
        [HttpPost]
        public ActionResult Create(string name)
        {
            // Because of the else-if, a blank name reports only the emptiness error and is never
            // checked for dots.
            if (string.IsNullOrWhiteSpace(name))
                AddError("Nazwa konfiguracji nie może być pusta");
            else if (name.Any(c => c == '.'))
                AddError("Nazwa konfiguracji nie może zawierać kropki");

            // On failure, Index is rendered with no model.
            if (!ModelState.IsValid)
                return View("Index");

            // The configuration is created and saved, and the save result is not inspected.
            var config = Configuration<DeviceConfig>.Create(name);
            config.Save();
            return View("Index", config);
        }

        [AuthorizeAccess(Permission.ManufacturerService, AccessRights.Change | AccessRights.Option | AccessRights.ReadOnly)]
        public ActionResult Delete(string name)
        {
            var config = DeviceConfig.Get(name);
            // Deletion is refused while any device is still assigned, and the configuration is
            // shown again with the error.
            if (config.Devices.Any())
            {
                ModelState.AddModelError("error", "Konfiguracja posiada przypisane urządzenia");
                return View("Index", config);
            }

            config.Delete();
            return View("Index");
        }

        [AuthorizeAccess(Permission.ManufacturerService, AccessRights.Change | AccessRights.Option | AccessRights.ReadOnly)]
        public ActionResult RemoveDevice(string config, string address)
        {
            var configEntityModel = DeviceConfig.Get(config);
            configEntityModel.RemoveDevice(address);

            return RedirectToAction("Index", new { name = configEntityModel.Name });
        }

        [HttpPost]
        public ActionResult AddDevice(string config, string address)
        {
            var configEntityModel = DeviceConfig.Get(config);

            // An empty address is skipped silently, and the redirect happens anyway.
            if (!string.IsNullOrEmpty(address))
                configEntityModel.AddDevice(address);

            return RedirectToAction("Index", new { name = configEntityModel.Name });
        }

        public ActionResult Choose()
        {
            return View("Choose");
        }

        [HttpPost]
        public ActionResult Choose(string config)
        {
            var instance = DeviceConfig.Get(config);
            // An unknown configuration name leaves instance null, so nothing is registered, and
            // the user is still sent to Home.
            instance?.AddDevice(Settings.UserHostAddress);

            return RedirectToAction("Index", "Home");
        }

        [AuthorizeAccess(Permission.ManufacturerService, AccessRights.Change | AccessRights.Option | AccessRights.ReadOnly)]
        [HttpPost]
        public ActionResult CreateUser(string name)
        {
            // There is no else between the two checks, so a blank name runs both the emptiness
            // check and the user lookup.
            if (string.IsNullOrWhiteSpace(name))
                ModelState.AddModelError("error", "Nazwa konfiguracji nie może być pusta");

            if (Lorvirix.Manufacture.Business.User.Get(name) == null)
                ModelState.AddModelError("error", "Nie znaleziono użytkownika o loginie=" + name);

            if (!ModelState.IsValid)
                return View("UserIndex");

            var config = Configuration<UserConfig>.Create(name);
            config.Save();
            return View("UserIndex", config);
        }

        [AuthorizeAccess(Permission.ManufacturerService, AccessRights.Change | AccessRights.Option | AccessRights.ReadOnly)]
        [HttpPost]
        public ActionResult DetailsUser(string name, string startView, FormCollection formData)
        {
            // Only the start view and the modules can be changed for a user configuration.
            var config = UserConfig.Get(name);
            config.StartView = startView;
            config.AllowedModules = GetAllowedModules(formData);
            var result = config.Save();
            if (result.Fail)
                AddErrors(result);

            return PartialView(UserConfig.Get(name));
        }

        /// <summary>
        /// Combines every selected module into one flags value. A key counts when it starts with
        /// "Device[" and its value contains "true"; a checkbox from the MVC helper posts
        /// "true,false" when ticked. Names that Enum.TryParse rejects are skipped. If nothing is
        /// ticked, the result is Modules.Empty. For example, ticked keys for modules A and B give A
        /// | B.
        /// </summary>
        private static Modules GetAllowedModules(FormCollection formData)
        {
            var ret = Modules.Empty;
            var modules = formData.AllKeys
                .Where(k => k.StartsWith("Device[") && formData[k].Contains("true"))
                .Select(dv => __choosedModuleRegex.Match(dv).Groups["module"].Value)
                .ToList();
            modules.ForEach(m =>
            {
                if (Enum.TryParse<Modules>(m, out var parsedModule))
                    ret |= parsedModule;
            });

            return ret;
        }

        [AuthorizeAccess(Permission.ManufacturerService, AccessRights.Change | AccessRights.Option | AccessRights.ReadOnly)]
        public ActionResult UserIndex(string name)
        {
            if (Request.IsAjaxRequest())
                return PartialView(UserConfig.Get(name));

            return View(UserConfig.Get(name));
        }

        [AuthorizeAccess(Permission.ManufacturerService, AccessRights.Change | AccessRights.Option | AccessRights.ReadOnly)]
        public ActionResult DetailsUser(string name)
        {
            if (Request.IsAjaxRequest())
                return PartialView(UserConfig.Get(name));

            return View(UserConfig.Get(name));
        }

        [AuthorizeAccess(Permission.ManufacturerService, AccessRights.Change | AccessRights.Option | AccessRights.ReadOnly)]
        public ActionResult DeleteUser(string name)
        {
            // Unlike Delete, this removes the configuration without checking for anything still
            // linked to it.
            UserConfig.Get(name).Delete();
            return View("UserIndex");
        }




        [AuthorizeAccess(Permission.ManufacturerService, AccessRights.Change | AccessRights.Option | AccessRights.ReadOnly)]
        public ActionResult EditDevice(DeviceModel model)
        {
            // ConfigurationForm builds the model for the shared Register view from the incoming
            // DeviceModel.
            return View("Register", new ConfigurationForm(this).EditDevice(model));
        }

        [AuthorizeAccess(Permission.ManufacturerService, AccessRights.Change | AccessRights.Option | AccessRights.ReadOnly)]
        [HttpPost]
        public ActionResult EditDevice(DeviceModel model, string submitBtn)
        {
            // Only the "Zapisz" submit button saves. Any other button redisplays the form without
            // changes.
            if (submitBtn == "Zapisz")
            {
                // Only the machine assignment is copied from the posted model.
                var device = Device.Get(model.Address);
                device.MachineId = model.MachineId;
                var result = device.Save();
                if (result.Fail)
                    AddErrors(result);
                else
                    return Url.IsLocalUrl(model.ReturnUrl) ? Redirect(model.ReturnUrl) : RedirectToAction("Index", "Home");
            }
            return View("Register", new ConfigurationForm(this).EditDevice(model));
        }
    }
}
