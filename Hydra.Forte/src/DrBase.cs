using System;
using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Klasa bazowa dla obiektów zarządzania dokumentami.
    /// </summary>
    /// <typeparam name="T">Typ obiektu zarządzania dokumentami.</typeparam>
    public abstract class DrBase<T> : DbObject<T> where T : DbObject<T>, new()
    {
        /// <summary>
        /// Pobiera lub ustawia identyfikator GUID obiektu.
        /// </summary>
        [DbField]
        public Guid Guid { get; set; }

        /// <summary>
        /// Pobiera lub ustawia datę ostatniej modyfikacji.
        /// </summary>
        [DbField("st_last_modified")]
        public DateTime ModifiedDate { get; set; }
    }
}
