using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Definicja typu cennika.
    /// </summary>
    [DbTable("HM.TC", TableFlags.Cached)]
    public sealed class PriceDef : DbObject<PriceDef>
    {
        /// <summary>
        /// Pobiera lub ustawia wartość określającą czy cennik jest aktywny.
        /// </summary>
        [DbField("aktywny")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Pobiera lub ustawia symbolika cennika.
        /// </summary>
        [DbField("kod")]
        public string Shortcut { get; set; }

        /// <summary>
        /// Pobiera lub ustawia rodzaj cennika.
        /// </summary>
        [DbField("rodzaj")]
        public PriceKind Kind { get; set; }

        /// <summary>
        /// Pobiera lub ustawia identyfikator powiązanego cennika.
        /// </summary>
        /// <remarks>
        /// Może być wykorzystywane jako identyfikator nadrzędnego cennika dla cenników "narzutowych"
        /// lub powiązanego z nim.
        /// </remarks>
        [DbField("powiazanie")]
        public int ParentId { get; set; }
    }
}
