/*
 * Button placements with explicit values: Navigation 0 to Options 3.
 */
namespace Logistyka.Web.ViewModel
{
    public enum ButtonPlace
    {
        Navigation = 0,
        Menu = 1,
        Content = 2,
        Options = 3
    }
}
