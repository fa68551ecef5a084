/*
 * Zdarzenie (stoppage reason) that can be registered at a work center.
 */
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("Event")]
    public class Event : ManufactureObject<Event>
    {
        [DbField(50, FieldFlags.Indexed)]
        public string Shortcut { get; set; }

        [DbField(255)]
        public string Name { get; set; }

        [DbField]
        public int WorkCenterId { get; set; }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
