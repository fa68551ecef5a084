/*
 * Rodzaj stojaka: how racks of the kind are used (Ai) and whether they leave the plant.
 */
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("StandDefinition")]
    public class StandDefinition : ManufactureObject<StandDefinition>
    {
        [DbField(50, FieldFlags.Indexed)]
        public string Shortcut { get; set; }

        [DbField]
        public StandAi Ai { get; set; }

        [DbField]
        public bool IsExternal { get; set; }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
