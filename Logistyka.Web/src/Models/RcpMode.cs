/*
 * Bit flags TimeSheet 1 and Labor 2; a value of 3 enables both.
 */
using System;

namespace Logistyka.Web.Models
{
    [Flags]
    public enum RcpMode
    {
        TimeSheet = 0x01,
        Labor = 0x02
    }
}
