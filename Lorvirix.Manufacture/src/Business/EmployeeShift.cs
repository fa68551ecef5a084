/*
 * Zmiana: a shift from its start to its end time of day (texts like "06:00"; an end before the
 * start runs past midnight).
 */
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("EmployeeShift")]
    public class EmployeeShift : ManufactureObject<EmployeeShift>
    {
        [DbField(20, FieldFlags.Indexed)]
        public string Shortcut { get; set; }

        [DbField(10)]
        public string Start { get; set; }

        [DbField(10)]
        public string End { get; set; }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
