/*
 * Holds an SQL query text that is saved as a CDATA section, so characters such as < and & need no
 * escaping.
 */
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiQuerableObject
    {
        private string _query = null;

        [XmlElement]
        [Description("Zapytanie SQL")]
        public XmlNode Query
        {
            get => new XmlDocument().CreateCDataSection(_query);
            // A null node is stored as an empty string; otherwise the node's Value is kept.
            set => _query = value != null ? value.Value : "";
        }
    }
}
