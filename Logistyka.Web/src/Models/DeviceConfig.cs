/*
 * Stores per-device settings: printers, stores, default machine and work center, menu text, and a
 * serialized list of work centers. Devices, identified by client address, are linked to one
 * config. Two static caches serve lookups, one from device address to config and one from config
 * name to config, and both reset whenever a DeviceConfig or Device changes. Current resolves the
 * config for the caller's address. Module and start-view checks defer to UserConfig when
 * Settings.Instance.UseModulesPerUser is on. AddDevice moves an address away from any other
 * config, and saving re-points the devices' ConfigId before saving them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Net;
using Hydra.Enova;
using RazorEngine;
using RazorEngine.Templating;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Authentication;
using Worm.Ui.Core;

namespace Logistyka.Web.Models
{
    [DbTable("Logistic.DeviceConfig", Flags = TableFlags.CacheAll | TableFlags.SaveUnchanged)]
    public class DeviceConfig : Configuration<DeviceConfig>
    {
        public DeviceConfig()
        {
            //Metoda używana przez Worm do tworzenia instancji obiektu
        }

        public DeviceConfig(string name)
            : base(name)
        {
            //Konstruktor używany w innych miejscach do tworzenia instancji obiektu
        }

        [DbField(FieldFlags.Nullable)]
        public string Printer1 { get; set; }

        [DbField(FieldFlags.Nullable)]
        public string Printer2 { get; set; }

        [DbField(int.MaxValue, FieldFlags.Nullable)]
        public string MenuInfo { get; set; }

        [DbField(FieldFlags.Nullable)]
        public string LibraAddress { get; set; }

        [Display(Name = "Używaj tylko klawiatury MES")]
        [DbField]
        public bool VirtualKeyboardOnly { get; set; }

        [DbField(FieldFlags.Nullable)]
        public int? StoreId { get; set; }

        private Store _store;

        public Store Store
        {
            // The setter keeps the id and object in step. Assigning StoreId directly after the
            // first read leaves the cached _store unchanged. The same pattern holds for WipStore,
            // DefaultMachine and DefaultWorkCenter.
            get { return _store ?? (_store = DbObject<Store>.GetOrCreate(StoreId)); }
            set
            {
                _store = value;
                StoreId = value == null ? (int?)null : value.Id;
            }
        }

        [DbField(FieldFlags.Nullable)]
        public int? WipStoreId { get; set; }

        private Store _wipStore;

        public Store WipStore
        {
            get { return _wipStore ?? (_wipStore = DbObject<Store>.GetOrCreate(WipStoreId)); }
            set
            {
                _wipStore = value;
                WipStoreId = value == null ? (int?)null : value.Id;
            }
        }

        [DbField(FieldFlags.Nullable)]
        public int? DefaultWorkCenterId { get; set; }

        private Machine _defaultMachine;

        [DbField(FieldFlags.Nullable)]
        public int? DefaultMachineId { get; set; }

        public Machine DefaultMachine
        {
            get { return _defaultMachine ?? (_defaultMachine = DbObject<Machine>.GetOrCreate(DefaultMachineId)); }
            set
            {
                _defaultMachine = value;
                DefaultMachineId = value == null ? (int?)null : value.Id;
            }
        }

        private WorkCenter _defaultWorkCenter;

        public WorkCenter DefaultWorkCenter
        {
            get { return _defaultWorkCenter ?? (_defaultWorkCenter = DbObject<WorkCenter>.GetOrCreate(DefaultWorkCenterId)); }
            set
            {
                _defaultWorkCenter = value;
                DefaultWorkCenterId = value == null ? (int?)null : value.Id;
            }
        }

        /// <summary>
        /// Holds the UTF-8 text of a serialized list of work center ids, up to 4000 characters. It
        /// is read and written only through WorkCenters.
        /// </summary>
        [DbField("WorkCenters", 4000, FieldFlags.Nullable)]
        internal string _workCenters { get; set; }

        public string MenuInfoFormated
        {
            get
            {
                try
                {
                    // Blank menu text returns an empty string without running Razor.
                    if (string.IsNullOrWhiteSpace(this.MenuInfo))
                        return string.Empty;

                    // MenuInfo is HTML-decoded before it is compiled as a Razor template. Any
                    // compile or run error comes back as text instead of being thrown.
                    return Engine.Razor.RunCompile(WebUtility.HtmlDecode(this.MenuInfo), null, new { });
                }
                catch (Exception ex)
                {
                    return "Błąd kompilacji: " + ex.Message;
                }
            }
        }

        private DbSet<Device> _devices;
        public DbSet<Device> Devices
        {
            // Loaded for this config on first access; the setter replaces the cached set.
            get { return _devices ?? (_devices = Device.Load(this)); }
            set { _devices = value; }
        }

        /// <summary>
        /// Stanowiska robocze
        /// </summary>
        public DbSet<WorkCenter> WorkCenters
        {
            get
            {
                // Parses and queries again on every read. Null or empty text gives an empty set,
                // and any failure in deserializing or loading also gives an empty set.
                var value = this._workCenters ?? string.Empty;
                try
                {
                    return string.IsNullOrEmpty(value) ? new DbSet<WorkCenter>() : DbObject<WorkCenter>.WhereIn(wc => wc.Id, UiHelper.Deserialize<List<int>>(Encoding.UTF8.GetBytes(value))).Load();
                }
                catch
                {
                    return new DbSet<WorkCenter>();
                }

            }
            // Stores only the ids, so the set's objects are not saved by this setter.
            set { this._workCenters = Encoding.UTF8.GetString(UiHelper.Serialize(value != null ? value.Select(wc => wc.Id).ToList() : null)); }
        }

        public List<int> WorkCentersIds
        {
            // Each read runs the WorkCenters parse and query again.
            get { return WorkCenters.Select(wc => wc.Id).ToList(); }
        }

        /// <summary>
        /// Konfiguracja odczytana dla urządzenia o adresie bieżącego klienta.
        /// Jeśli brak konfiguracji zwracana jest pusta konfiguracja - wszystkie parametry puste.
        /// Obiekt nigdy nie zwraca nulla.
        /// </summary>
        public static DeviceConfig Current
        {
            // The address comes from Settings.UserHostAddress. The fallback is a new unsaved
            // instance built on every read for an unknown address.
            get { return GetDevcieConfiguration(Settings.UserHostAddress) ?? new DeviceConfig(""); }
        }

        private static IDictionary<string, DeviceConfig> LoadDevices()
        {
            // ToDictionary throws on two devices with the same address; the cache compares keys
            // ignoring case.
            return Device.All().Load().ToDictionary(dv => dv.Address, dv => dv.Config);
        }

        /// <summary>
        /// Address-to-config cache. Init subscribes to change events on both tables so any edit
        /// resets it, and Preload refills it from LoadDevices.
        /// </summary>
        private static readonly ICache<string, DeviceConfig> _devicesCache = new Cache<string, DeviceConfig>(StringComparer.OrdinalIgnoreCase)
            .Init(() =>
            {
                DbObject<DeviceConfig>.Adapter.ObjectChanged += (sender, args) => _devicesCache.Reset(false);
                DbObject<Device>.Adapter.ObjectChanged += (sender, args) => _devicesCache.Reset(false);
            })
            .Preload(LoadDevices);

        /// <summary>
        /// Name-to-config cache. Keys matching String.IsNullOrWhiteSpace are mapped to null by the
        /// IfReturn rule.
        /// </summary>
        private static readonly ICache<string, DeviceConfig> _configCache = new Cache<string, DeviceConfig>(StringComparer.OrdinalIgnoreCase)
            .Init(() =>
            {
                DbObject<DeviceConfig>.Adapter.ObjectChanged += (sender, args) => _configCache.Reset(false);
                DbObject<Device>.Adapter.ObjectChanged += (sender, args) => _configCache.Reset(false);
            })
            .IfReturn(String.IsNullOrWhiteSpace, config => null)
            .Preload(() => DbObject<DeviceConfig>.All().Load().ToDictionary(c => c.Name, c => c));

        public override bool IsAllowedModule(Modules module)
        {
            // With per-user modules off, only the device's own module settings apply.
            if (!Settings.Instance.UseModulesPerUser)
                return base.IsAllowedModule(module);

            var userConfig = UserConfig.Current;
            // Falls back to the device settings when no user is logged in or that user has no
            // config.
            return userConfig == null ? base.IsAllowedModule(module) : userConfig.IsAllowedModule(module);
        }

        public string GetStartView(User user)
        {
            // The device start view applies when per-user modules are off or no user is given.
            if (!Settings.Instance.UseModulesPerUser || user == null)
                return StartView;

            var userConfig = UserConfig.Get(user.LoginName);
            // A user config overrides the start view only when its StartView is non-empty.
            return !string.IsNullOrEmpty(userConfig?.StartView) ? userConfig.StartView : StartView;
        }

        public Modules UserModules
        {
            get
            {
                if (!Settings.Instance.UseModulesPerUser)
                    return AllowedModules;

                // Uses the session's logged user, unlike GetStartView, which takes the user as an
                // argument.
                var user = Worm.Authentication.Session.LoggedUser;
                if (user == null)
                    return AllowedModules;

                var userConfig = UserConfig.Get(user.LoginName);
                return userConfig == null ? AllowedModules : userConfig.AllowedModules;
            }
        }


        /// <summary>
        /// Dodaj nowe urządzenie. Jeśli pasuje pod istniejący to ustaw go jako nowe istniejące
        /// </summary>
        /// <param name="address"></param>
        public void AddDevice(string address)
        {
            var devicesSet = this.Devices;
            // An address already in this config returns at once and saves nothing.
            if (devicesSet.Get(d => d.Address == address) != null)
                return;

            //Jezeli urzadzenie jest juz przypisane do innej konfiguracji to przypisz je do tej i usun z wczesniejszej
            var configOfDevice = GetDevcieConfiguration(address);
            // The other config saves itself inside RemoveDevice, before this config is saved.
            configOfDevice?.RemoveDevice(address);

            devicesSet.Add(new Device(address));
            // The save triggers OnAfterSave, which writes this config's Id into every device and
            // saves them.
            this.Save();
        }

        public void RemoveDevice(string address)
        {
            // Removing an address that is not present does nothing and saves nothing.
            var device = this.Devices.Get(d => d.Address == address);
            if (device == null)
                return;
            this.Devices.Remove(device);
            this.Save();
        }

        public static DeviceConfig GetDevcieConfiguration(string address)
        {
            lock (_devicesCache)
            {
                // The existence check and the read run under one lock on the cache, and an unknown
                // address yields null.
                return _devicesCache.Items.ContainsKey(address) ? _devicesCache.Get(address) : null;
            }
        }

        public static DeviceConfig Get(string name)
        {
            // Name lookup ignores case; blank names give null.
            return _configCache.Get(name);
        }

        protected override void OnAfterSave(Result result)
        {
            base.OnAfterSave(result);
            // Devices are written only when the config save succeeded.
            if (!result.Succeed)
                return;
            //Ponieważ dodajemy w konfiguracji użyjemy konfigracji do dodawania nowego urządzenia
            foreach (var device in Devices)
            {
                device.ConfigId = this.Id;
            }
            // Reading Devices loads the set if needed, so even a config with no device changes
            // saves its devices here.
            this.Devices.Save();
        }

        protected override void OnAfterDelete(Result result)
        {
            base.OnAfterDelete(result);
            if (!result.Succeed)
                return;
            // Devices are deleted only after the config delete succeeded.
            result += this.Devices.Delete();
        }
        /// <summary>
        /// Pobierz konfiguracje rejestracji robocizny dla zadanych urządzeń
        /// </summary>
        public static IEnumerable<DeviceConfig> LoadAll()
        {
            // Enumerates every config held in the name cache.
            return _configCache.Items.Select(i => i.Value);
        }
    }
}
