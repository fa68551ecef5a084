using System;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Wyrównanie poziome
    /// </summary>
    [Serializable]
    public enum UiHorizontalAlignment
    {
        /// <summary>
        /// Rozciągnij
        /// </summary>
        Stretch,

        /// <summary>
        /// Środek
        /// </summary>
        Center,

        /// <summary>
        /// Left
        /// </summary>
        Left,

        /// <summary>
        /// Right
        /// </summary>
        Right
    }
}
