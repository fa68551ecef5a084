/*
 * Chooses the visual style of a gauge from a fixed set of preset looks, each with a Polish
 * summary.
 */
using System;

namespace Worm.Ui.Core.UiElements
{
    /// <summary>
    /// Implicit values 0 to 7 follow declaration order, so CleanWhiteModel is the default and
    /// reordering changes what serialized integers mean.
    /// </summary>
    [Serializable]
    public enum GaugeModel
    {
        /// <summary>
        /// Czysty biały
        /// </summary>
        CleanWhiteModel,

        /// <summary>
        /// Kosmiczny
        /// </summary>
        CosmicModel,

        /// <summary>
        /// Smart
        /// </summary>
        SmartModel,

        /// <summary>
        /// Żółty Submarine
        /// </summary>
        YellowSubmarineModel,

        /// <summary>
        /// Klasyczny
        /// </summary>
        ClassicModel,

        /// <summary>
        /// iStyle
        /// </summary>
        IStyleModel,

        /// <summary>
        /// Postęp
        /// </summary>
        ProgressiveModel,

        /// <summary>
        /// Mroczne światło
        /// </summary>
        MagicLightModel
    }
}
