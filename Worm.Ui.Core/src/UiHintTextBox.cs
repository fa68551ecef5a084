/*
 * A text box with a list of suggested values; the list is written to XML only when it has entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiHintTextBox : UiTextBox
    {
        [XmlIgnore]
        public bool ValuesSpecified => Values.Any();

        public List<UiComboBoxValue> Values = new List<UiComboBoxValue>();
    }
}
