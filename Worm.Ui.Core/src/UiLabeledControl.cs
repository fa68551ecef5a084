/*
 * Adds font size, font colour and label-width settings to a control, and carries them over when
 * the control is converted to another type.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiLabeledControl : UiControl
    {
        [XmlAttribute]
        [Description("Wielkość czcionki")]
        public string FontSize { get; set; }

        [XmlAttribute]
        [DefaultValue("Black")]
        [Description("Kolor czcionki")]
        public string FontColor { get; set; } = "Black";

        [XmlAttribute]
        [Description("Szerokość opisu")]
        [DisplayName("Szerokość opisu")]
        public string TextWidth { get; set; }

        /// <summary>
        /// Lets the base produce the new instance, then copies the three settings only if that
        /// instance is also a labeled control; any other result is returned as it is.
        /// </summary>
        public override UiControl Cast(System.Type type)
        {
            var field = base.Cast(type);

            if (field is UiLabeledControl uiField)
            {
                uiField.FontSize = FontSize;
                uiField.FontColor = FontColor;
                uiField.TextWidth = TextWidth;
            }

            return field;
        }
    }
}
