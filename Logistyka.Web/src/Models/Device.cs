/*
 * Database entity for the Logistic.Device table, keyed by Address, that links an address to a
 * configuration and an optional machine. Config and Machine are loaded by their IDs on first
 * access and cached. Load fetches every device of one configuration and presets each device's
 * cached config, so Config makes no further lookup. Current finds the device whose address matches
 * the request host.
 */
#region using directives

using System;
using System.Web;
using Lorvirix.Manufacture.Business;
using Worm;


using Worm.Ui.Core.Reports;

#endregion

namespace Logistyka.Web.Models
{
    [DbTable("Logistic.Device")]
    public sealed class Device : DbObject<Device>
    {
        private DeviceConfig _config;
        private Machine _machine;

        public Device()
        {
        }

        public Device(string address)
        {
            Address = address;
        }

        [DbField(FieldFlags.PK | FieldFlags.Required)]
        public string Address { get; set; }

        [DbField(FieldFlags.Required | FieldFlags.FK)]
        public int ConfigId { get; set; } 

        [DbField(FieldFlags.Nullable)]
        public int? MachineId { get; set; }

        public DeviceConfig Config
        {
            get
            {
                // The cached value is kept even if ConfigId changes later; Machine behaves the
                // same way for MachineId.
                return _config ?? (_config = DbObject<DeviceConfig>.Get(ConfigId));
            }
        }

        public Machine Machine
        {
            get
            {
                return _machine ?? (_machine = DbObject<Machine>.Get(MachineId));
            }
        }

        public static DbSet<Device> Load(DeviceConfig config)
        {
            // OnLoad sets the private _config field on each loaded device to the config that was
            // passed in.
            return  Where(d => d.ConfigId == config.Id).OnLoad(d=>d._config=config).Load();        
        }

        public static Device Get(string address)
        {
            return DbObject<Device>.Get(d => d.Address == address);           
        }

        public static Device Current
        {
            get
            {
                return Get(Settings.UserHostAddress);
            }
        }

     }
}
