/*
 * Configures an image control: the names of data fields that supply file metadata, and whether and
 * when the image-picking menu icon shows.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiImage : UiLabeledControl
    {
        /// <summary>
        /// Both values equal their DefaultValue attributes, so XmlSerializer omits them when
        /// unchanged, and a file without them loads back to these same values.
        /// </summary>
        public UiImage()
        {
            ShowMenu = true;
            ShowMenuMode = ShowMenuMode.Hover;
        }

        /// <summary>
        /// These hold field names as text, not the values themselves; a null one is left out of the
        /// XML.
        /// </summary>
        [XmlAttribute]
        [Description("Nazwa pola zawierającego wielkość pliku")]
        public string FileSizeField { get; set; }

        [XmlAttribute]
        [Description("Nazwa pola zawierającego datę utworzenia")]
        public string CreationDateField { get; set; }

        [XmlAttribute]
        [Description("Nazwa pola zawierającego datę modyfikacji")]
        public string LastModificationField { get; set; }

        [XmlAttribute]
        [Description("Nazwa pola zawierającego datę ostatniego dostępu")]
        public string LastAccessField { get; set; }

        [XmlAttribute]
        [Description("Nazwa pola zawierającego nazwę pliku")]
        public string FileNameField { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        [Description("Pokazuj ikonę wyboru obrazka")]
        public bool ShowMenu { get; set; }

        [XmlAttribute]
        [DefaultValue(ShowMenuMode.Hover)]
        [Description("Widoczność ikony wyboru obrazka")]

        public ShowMenuMode ShowMenuMode { get; set; }
    }
}
