/*
 * A text box type with no members of its own beyond those of UiTextBox.
 */
namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiPasswordBox : UiTextBox
    {
    }
}
