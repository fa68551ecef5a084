/*
 * Bit flags for employee login; a value of 6 enables both keycards.
 */
using System;

namespace Logistyka.Web
{
    [Flags]
    public enum EmployeeAuthentication
    {
        IdWithPrefix = 1,
        Keycard1 = 0x02,
        Keycard2 = 0x04
    }
}
