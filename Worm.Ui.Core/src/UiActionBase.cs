/*
 * Holds the serialized presentation settings shared by actions: icon, placement, description,
 * priority and key gesture, each written as an XML attribute.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    public class UiActionBase : UiControl
    {
        [XmlAttribute]
        public string Icon { get; set; }

        [XmlAttribute]
        public UiButtonPlace Place { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        [XmlAttribute]
        public int Priority { get; set; }

        [XmlAttribute]
        public string KeyGesture { get; set; }
    }
}
