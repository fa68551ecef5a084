/*
 * A labeled control holding HTML text, saved as a child element.
 */
namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiRichText : UiLabeledControl
    {
        public string HtmlText { get; set; }
    }
}
