/*
 * Maps enova units of measure, with Name read from "Opis" and a Precision value.
 */
using Worm;

namespace Hydra.Enova
{
    [DbTable("Jednostki", Flags = TableFlags.Cache | TableFlags.External)]
    public sealed class UnitOfMeasure : NamedEnovaObject<UnitOfMeasure>
    {
        [DbField("Opis")]
        public override string Name { get; set; }

        [DbField("Precyzja")]
        public int Precision { get; set; }
    }
}
