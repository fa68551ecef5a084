/*
 * Chooses a flat table or tree list layout for a data grid.
 */
using System;

namespace Worm.Ui.Core
{
    [Serializable]
    public enum UiDataGridViewType
    {
        TableView,
        TreeListView
    }
}
