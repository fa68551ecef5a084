/*
 * Scrap of a reason registered with work on an operation.
 */
using Worm;

namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// Scrap registered against one labor record; the reason's shortcut, name and text and the work
    /// center, machine, routing process and shift are stored on the row itself.
    /// </summary>
    [DbTable("ScrapLabor")]
    public class ScrapLabor : ManufactureObject<ScrapLabor>
    {
        /// <summary>
        /// Indexed, since scraps are looked up by the labor they were registered with.
        /// </summary>
        [DbField(FieldFlags.Indexed)]
        public int WorkOrderLaborId { get; set; }

        [DbField]
        public int WorkCenterId { get; set; }

        [DbField(FieldFlags.Nullable)]
        public int? MachineId { get; set; }

        [DbField]
        public int RoutingProcessId { get; set; }

        [DbField(50)]
        public string Shortcut { get; set; }

        [DbField(255)]
        public string Name { get; set; }

        [DbField(1000)]
        public string Reason { get; set; }

        /// <summary>
        /// Nullable, so a scrap reason can be recorded without a quantity.
        /// </summary>
        [DbField(18, 4, FieldFlags.Nullable)]
        public decimal? ScrapQty { get; set; }

        [DbField(20)]
        public string Shift { get; set; }
    }
}
