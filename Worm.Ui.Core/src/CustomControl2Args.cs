/*
 * Pairs a UiCustomControl with an IDataGrid; both properties start null and are set after
 * construction.
 */
namespace Worm.Ui.Core
{
    #region ValueControl2

    public class CustomControl2Args 
    {
        public UiCustomControl CustomControl { get; set; }
        public IDataGrid DataGrid { get; set; }

        public CustomControl2Args()
        {
            
        }
    }

    #endregion
}
