using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Regułowe formatowanie wierszy hierarchii.
    /// </summary>
    [Serializable]
    public class FormattingRule
    {
        public FormattingRule()
        {
            BackgroundColor = "Green";
            ForegroundColor = "Black";
        }
        /// <summary>
        /// Wyrażenie
        /// </summary>
        [XmlAttribute]
        public string Expression { get; set; }
        /// <summary>
        /// Kolor tła
        /// </summary>
        [XmlAttribute]
        public string BackgroundColor { get; set; }
        /// <summary>
        /// Kolor czcionki
        /// </summary>
        [XmlAttribute]
        public string ForegroundColor { get; set; }
        /// <summary>
        /// Priorytet
        /// </summary>
        [XmlAttribute]
        public int Priority { get; set; }
        /// <summary>
        /// Reguła globalna - stosowana przy zmianie typu relacji
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsGlobal { get; set; }
    }
}
