using System;
using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Klasa bazowa dla obiektów stref SSCommon z przypisaną właściwością Guid.
    /// </summary>
    /// <typeparam name="T">Typ obiektu stref SSCommon.</typeparam>
    public abstract class StGuidedObject<T> : DbObject<T> where T : StGuidedObject<T>, new()
    {
        /// <summary>
        /// Pobiera lub ustawia właściwość Guid dla obiektu.
        /// </summary>
        [DbField]
        public Guid Guid { get; set; }

        /// <summary>
        /// Pobiera obiekt
        /// </summary>
        /// <param name="guid">Identyfikator GUID strefy SSCommon</param>
        public new static T Get(Guid guid)
        {
            return Get(el => el.Guid == guid);
        }
    }
}
