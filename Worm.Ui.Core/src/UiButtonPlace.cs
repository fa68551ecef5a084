using System;
using System.ComponentModel;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Miejsce w interfejsie użytkownika w którym mogą być umieszczone przyciski służące do uruchomienia akcji
    /// </summary>
    [Serializable,Flags]
    // ReSharper disable once InconsistentNaming
    public enum UiButtonPlace
    {
        /// <summary>
        /// Brak
        /// </summary>
        [Description("Brak")] None = 0x0,
        /// <summary>
        /// Przycisk
        /// </summary>
        [Description("Przycisk")] Button = 0x1,
        /// <summary>
        /// Menu
        /// </summary>
        [Description("Menu")] Menu = 0x2,

        /// <summary>
        /// Pasek narzędzi
        /// </summary>
        [Description("Pasek narzędzi")] Toolbar = 0x4
    }
}
