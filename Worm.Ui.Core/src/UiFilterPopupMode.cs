/*
 * Selects which kind of popup a column filter opens.
 */
using System;

namespace Worm.Ui.Core
{
    [Serializable]
    public enum UiFilterPopupMode
    {
        Default,
        List,
        CheckedList,
        ExcelSmart
    }
}
