using System;
using System.ComponentModel.DataAnnotations;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Typ wyszukiwarki kolumn
    /// </summary>
    [Serializable]
    public enum UiColumnChooserType
    {
        /// <summary>
        /// Wyszukiwarka
        /// </summary>
        [Display(Name = "Wyszukiwarka")] Lookup,

        /// <summary>
        /// Okno
        /// </summary>
        [Display(Name = "Okno")] Window
    }
}
