/*
 * Places a label either above or below its element.
 */
using System;

namespace Worm.Ui.Core.UiElements
{
    [Serializable]
    public enum LabelPostion
    {
        Top,
        Bottom
    }
}
