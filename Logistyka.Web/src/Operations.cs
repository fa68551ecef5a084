/*
 * Flags for allowed multiple operations. DenyMultipleOperations is 0, and MultipleOperations is
 * 0x03, the union of the two other flags.
 */
using System;
using System.ComponentModel;

namespace Logistyka.Web
{
    [Flags]
    public enum Operations
    {
        [Description("Zakaz wielu operacji")] DenyMultipleOperations = 0,

        [Description("RoutingProcess+RoutingProcess")]
        MultipleRoutingProcesses = 0x01,

        [Description("Process+Process")] MultipleProcesses = 0x02,

        [Description("RoutingProcess+Process")]
        MultipleOperations = 0x03
    }
}
