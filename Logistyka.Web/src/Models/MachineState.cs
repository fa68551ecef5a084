/*
 * Machine states with Polish descriptions, numbered 0–3 in declared order from Ok to ToConfirm.
 */
using System.ComponentModel;

namespace Logistyka.Web.Models
{
    public enum MachineState
    {
        [Description("Działa")] Ok,

        [Description("Przyjęte")] Accepted,

        [Description("Zarejestrowane")] Crash,

        [Description("Niepotwierdzone")] ToConfirm
    }
}
