using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Definicja klasyfikacji HM.
    /// </summary>
    [DbTable("SSCommon.STClasificationsDef", null)]
    public sealed class HmClasificationDef : StGuidedObject<HmClasificationDef>
    {
        /// <summary>
        /// Pobiera lub ustawia nazwę programu, który utworzył klasyfikację.
        /// </summary>
        [DbField]
        public string Owner { get; set; }

        /// <summary>
        /// Pobiera lub ustawia nazwę klasyfikacji.
        /// </summary>
        [DbField]
        public string Name { get; set; }
    }
}
