/*
 * A container with an orientation, saved as a child element.
 */
namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiLayout : UiContainer
    {
        public UiOrientation Orientation { get; set; }
    }
}
