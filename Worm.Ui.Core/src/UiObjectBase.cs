/*
 * Shared base for object-bound controls. It holds a data filter, read-only and new-object editing
 * flags, and the name of a static data-source property, all saved as XML attributes.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiObjectBase : UiLabeledControl
    {
        [XmlAttribute]
        [Description("Filtr danych")]
        public string Filter { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Tylko do odczytu")]
        public bool IsReadonly { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Edytowalne, gdy nowy obiekt")]
        public bool IsEditableWhenNew { get; set; }

        [XmlAttribute]
        [Description("Statyczna właściwość źródła danych")]
        public string ItemsSource { get; set; }
    }
}
