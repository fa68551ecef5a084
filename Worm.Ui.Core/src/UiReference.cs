/*
 * A labeled control for a referenced value, with read-only and clear-button flags and a binding
 * path to a nested property, all saved as XML attributes.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiReference : UiLabeledControl
    {
        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Tylko do odczytu")]
        public bool IsReadonly { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Możliwość czyszczenia wartości")]
        public bool DelButton { get; set; }

        [XmlAttribute]
        [Description("Powiązanie do podrzednej właściwości")]
        public string NestedBinding { get; set; }
    }
}
