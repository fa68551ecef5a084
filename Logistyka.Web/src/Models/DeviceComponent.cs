/*
 * Persists a link that makes one device a component of another, keyed by DeviceId and ComponentId.
 * Before saving, the link is refused if the component already belongs to some device, or if the
 * component is this device itself or one of its ancestors, which would create a cycle. A
 * successful save marks the component inactive, and a delete makes it active again. Device and
 * Component are fetched lazily and cached.
 */
using System;
using Hydra.Core;
using Hydra.Enova;
using Lorvirix.Priroren;
using Worm;
using Worm.Ui.Core;

namespace Logistyka.Web.Models
{
    public class DeviceComponent : DbObject<DeviceComponent>
    {
        [DbField(FieldFlags.Primary)]
        public Int32 DeviceId { get; set; }

        [DbField(FieldFlags.Secondary)]
        public Int32 ComponentId { get; set; }

        private Hydra.Enova.Device _device;
        private Hydra.Enova.Device _component;

        public DeviceComponent() { }

        public DeviceComponent(int deviceId, int componentId)
        {
            DeviceId = deviceId;
            ComponentId = componentId;
        }

        /// <summary>
        /// Fetched on first access and cached in _device, so a later change to DeviceId does not
        /// refresh it.
        /// </summary>
        public Hydra.Enova.Device Device => _device ?? (_device = Hydra.Enova.Device.Get(DeviceId));

        public Hydra.Enova.Device Component => _component ?? (_component = Hydra.Enova.Device.Get(ComponentId));

        /// <summary>
        /// Walks upward from Device through each link in which the current device is a component,
        /// and stops at the top device, where no such link exists.
        /// </summary>
        private Boolean IsDescendantOrSelf(Hydra.Enova.Device ancestor)
        {
            var parent = Device;
            while (parent != null)
            {
                if (parent.Id == ancestor.Id)
                {
                    return true;
                }

                // OnBeforeSave refuses a second link for the same ComponentId, so this lookup
                // yields at most one parent, or null at the top.
                var parentLink = Get(dc => dc.ComponentId == parent.Id);
                parent = parentLink?.Device;
            }

            return false;
        }

        public static DeviceComponent Get(Int32 deviceId, Int32 componentId) => Get(dc => dc.DeviceId == deviceId && dc.ComponentId == componentId);

        protected override void OnBeforeSave(Result result)
        {
            // Runs the duplicate check first, and only when it passes runs the cycle check, so at
            // most one of the two errors is reported.
            var toDevice = Get(dc => dc.ComponentId == ComponentId);
            if (toDevice != null)
            {
                result.AddError($"Komponent jest już przypisany do urządzenia {toDevice.Device.Shortcut}");
            }
            else if (IsDescendantOrSelf(Component))
            {
                result.AddError("Komponent jest urządzeniem lub elementem nadrzędnym dla tego urządzenia");
            }

            // base.OnBeforeSave runs only when neither check added an error.
            if (result.Fail)
            {
                return;
            }

            base.OnBeforeSave(result);
        }

        protected override void OnAfterSave(Result result)
        {
            // The component's save result is merged, so a failure to deactivate it shows up in the
            // link's save result.
            Component.IsActive = false;
            result.Append(Component.Save());
        }

        protected override void OnAfterDelete(Result result)
        {
            Component.IsActive = true;
            result.Append(Component.Save());
        }
    }
}
