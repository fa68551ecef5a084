/*
 * An object-base control with no members beyond those it inherits.
 */
namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiMultiObject : UiObjectBase
    {
    }
}
