/*
 * Holds one grid row's height as a string, saved as an XML attribute.
 */
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [System.Serializable]
    public class RowDefinition
    {
        [XmlAttribute]
        [System.ComponentModel.Description("Wysokość")]
        public string Height { get; set; }
    }
}
