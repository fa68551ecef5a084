/*
 * Shows a base device with its installed components and lets the user attach or detach component
 * devices. The POST Index checks that both device ids resolve through Device.Get, then builds a
 * DeviceComponent link and saves it. Delete looks up a link by its own id and removes it. Both
 * POST actions end by calling the GET Index directly, so any errors added to ModelState show on
 * the same page.
 */
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using System.Web.Mvc;
using Settings = Logistyka.Web.Settings;
using Device = Hydra.Enova.Device;

namespace Logistyka.Web.Controllers
{
    /// <summary>
    /// Montaż urządzeń. Dodawanie komponentów do urządzeń
    /// </summary>
    public class MontageController : SessionController
    {
        /// <summary>
        /// Urządzenie podstawowe, na index-ie wyświetlane są
        /// wszystkie komponenty zainstalowane w  tym urządzeniu.
        /// </summary>
        /// <param name="id">Numer urządzenia</param>
        public ActionResult Index(int? id)
        {
            return View("Index", Device.Get(id));
        }
        
        /// <summary>
        /// Dodaj komptent do urządzenia podstawowego.
        /// </summary>
        /// <param name="id">Numer urządzenia</param>
        /// <param name="componentId">Nr komponentu</param>
        [HttpPost]
        public ActionResult Index(int? id, int? componentId)
        {
            if(Device.Get(id) == null)
                ModelState.AddModelError("error", $"Błędny kod urządzenia. {Settings.Instance.DevicePrefix}{id}");
            else
            {
                // With no componentId nothing is saved and no error is added, so the page simply
                // redisplays.
                if (componentId .HasValue)
                {
                    if(Device.Get(componentId) == null)
                        ModelState.AddModelError("error", $"Błędny kod komponentu. {Settings.Instance.DevicePrefix}{componentId}");
                    else
                    {
                        var device = new DeviceComponent(id.Value, componentId.Value);
                        // The connection is set right before every Save and Delete in this
                        // controller.
                        HmSystemExtensions.SetConnection();
                        var result = device.Save();
                        if (result.Fail)
                        {
                            ModelState.AddModelError("error", result.ToString());
                        }
                    }
                }
            }
            // Calling the GET action instead of redirecting keeps ModelState errors for the view;
            // the device is loaded again.
            return Index(id);
        }

        /// <summary>
        /// Usunięcie komponentu z dokumentu.
        /// </summary>
        /// <param name="id">Numer pozycji na dokumencie.</param>
        [HttpPost]
        public ActionResult Delete(int id)
        {
            var deviceComponent = DeviceComponent.Get(id);
            if (deviceComponent != null)
            {
                // The parameter is reused: it arrives as the link id and is replaced by the owning
                // device id, so the page returns to the device the component left.
                id = deviceComponent.DeviceId;
                HmSystemExtensions.SetConnection();
                var result = deviceComponent.Delete();
                if (result.Fail)
                {
                    ModelState.AddModelError("error", result.ToString());
                }
                return Index(id);
            }
            // An unknown link id adds no error and renders Index with no device.
            return Index(null);
        }
    }
}
