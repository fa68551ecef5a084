/*
 * Plain holder of a device address, config text, optional machine ID and the URL to return to.
 */
namespace Logistyka.Web.Models
{
    public class DeviceModel
    {
        public string Config { get; set; }

        public string Address { get; set; }

        public string ReturnUrl { get; set; }

        public int? MachineId { get; set; }
    }
}
