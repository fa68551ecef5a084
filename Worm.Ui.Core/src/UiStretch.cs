/*
 * Sets how content is sized to fit its space, with Polish labels read through DataAnnotations
 * Display attributes.
 */
using System.ComponentModel.DataAnnotations;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Values are explicit, so reordering names keeps stored integers; None is the default.
    /// </summary>
    public enum UiStretch
    {
        /// <summary>
        /// Oryginalny rozmiar
        /// </summary>
        [Display(Name = "Oryginalny rozmiar")] None = 0,
        /// <summary>
        /// Wypełnij
        /// </summary>
        [Display(Name = "Wypełnij")] Fill = 1,
        /// <summary>
        /// Dopasuj
        /// </summary>
        [Display(Name = "Dopasuj")] Uniform = 2,
        /// <summary>
        /// Rozciagnij
        /// </summary>
        [Display(Name = "Rozciagnij")] UniformToFill = 3
    }
}
