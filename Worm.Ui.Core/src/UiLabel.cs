/*
 * A labeled control whose only addition is a bold-text flag, saved as an XML attribute.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiLabel : UiLabeledControl
    {
        [XmlAttribute]
        [Description("Tekst pogrubiony")]
        public bool IsBold { get; set; }
    }
}
