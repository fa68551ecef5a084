/*
 * Bit flags for the machine source with Polish descriptions; Norm combined with WorkCenter gives
 * 3.
 */
using System;
using System.ComponentModel;

namespace Logistyka.Web
{
    [Flags]
    public enum MachineSource
    {
        [Description("Brak")] None = 0,

        [Description("Norm procesu")] Norm = 0x01,

        [Description("Stanowiska roboczego")] WorkCenter = 0x02
    }
}
