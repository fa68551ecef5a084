/*
 * Carries a message box's title, text, icon and buttons as XML attributes, and is the type of
 * UiAction's Message.
 */
using System;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [Serializable]
    public class UiMessage
    {
        [XmlAttribute]
        public string Title { get; set; }

        [XmlAttribute]
        public string Text { get; set; }

        [XmlAttribute]
        public UiMessageIcon Icon { get; set; }

        [XmlAttribute]
        public UiMessageButton Buttons { get; set; }
    }
}
