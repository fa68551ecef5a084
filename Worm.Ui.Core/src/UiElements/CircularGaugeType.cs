/*
 * Selects the shape of a circular gauge: full, half or coloured circle; FullCircle is default.
 */
using System;

namespace Worm.Ui.Core.UiElements
{
    [Serializable]
    public enum CircularGaugeType
    {
        /// <summary>
        /// Pełne kolo
        /// </summary>
        FullCircle,
        /// <summary>
        /// Pół koła
        /// </summary>
        HalfCircle,
        /// <summary>
        /// Koło kolorowe
        /// </summary>
        ColorCircle
    }
}
