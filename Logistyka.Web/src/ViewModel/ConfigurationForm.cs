/*
 * Builds the device edit form. It gets a form from the session controller tagged with the
 * configuration module, sets the buttons and title, and points the return address at the
 * configuration index for the device's configuration. It also offers a machine list made of a
 * blank entry followed by every enabled machine.
 */
using Logistyka.Web.Controllers;
using Logistyka.Web.Models;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.ViewModel
{
    public class ConfigurationForm : FormBase
    {
        public ConfigurationForm(SessionController controller) : base(controller)
        {
        }

        public Form<DeviceModel> EditDevice(DeviceModel model)
        {
            var form = GetForm(model);
            form.PrevButton = "Powrót";
            form.NextButton = "Zapisz";
            form.SetTitle("Edycja urządzenia");
            // The same address is stored on the model and the form, so the hidden field below
            // posts it back with the edit.
            model.ReturnUrl = form.ReturnUrl = _controller.UrlHelper.Action("Index", "Configuration", new { name = model.Config });

            form.Field(m => m.ReturnUrl).Hidden();
            form.Field(m => m.Address).ReadOnly();
            var machineBuilder = new SelectBuilder<MachineModel>(m => m.Id, m => m.Name);
            // The blank entry comes first, with a null Id, so a device can be saved with no
            // machine.
            var machines = _emptyMachine.Concat(Machine.Where(m => m.State == Lorvirix.Manufacture.Business.MachineState.Enabled).Load().Select(m => new MachineModel(m)));
            form.Field(m => m.MachineId).AvailableValues(mi => machines, machineBuilder)
                .WithLabel("Maszyna");
            return form;
        }

        private Form<T> GetForm<T>(T model) where T : class
        {
            var form = _controller.GetForm(model);
            form.Module = "Konfiguracja";
            return form;
        }
        /// <summary>
        /// A single shared blank entry, reused by every form that is built.
        /// </summary>
        private static readonly MachineModel[] _emptyMachine = new[] { new MachineModel() };
    }
}
