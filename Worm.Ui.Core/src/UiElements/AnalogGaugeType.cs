/*
 * Chooses between a circular and a linear analog gauge.
 */
using System;

namespace Worm.Ui.Core.UiElements
{
    [Serializable]
    public enum AnalogGaugeType
    {
        CircularGauge,
        LinearGauge
    }
}
