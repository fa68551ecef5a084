using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Klasa bazowa dla nazwanych obiektów stref SSCommon.
    /// </summary>
    /// <typeparam name="T">Typ obiektu strefy SSCommon.</typeparam>
    public abstract class StNamedObject<T> : StGuidedObject<T> where T : StNamedObject<T>, new()
    {
        /// <summary>
        /// Pobiera lub ustawia nazwę obiektu.
        /// </summary>
        [DbField]
        public string Name { get; set; }

        /// <summary>
        /// Pobiera nazwę w postaci łańcucha znaków.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
