/*
 * Declares a delegate that takes no arguments and returns nothing.
 */
namespace Worm.Ui.Core
{
    public delegate void UiCustomControlEventArgs();
}
