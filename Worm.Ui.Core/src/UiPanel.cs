/*
 * A panel container with scrolling and lazy-load options that reports it allows create, read,
 * update and delete.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiPanel : UiContainer
    {
        /// <summary>
        /// The three false assignments repeat the language defaults; the inherited ContainerType is
        /// set to Panel.
        /// </summary>
        public UiPanel()
        {
            Scrollable = false;
            DisableHorizontalScroll = false;
            DisableVerticalScroll = false;
            ContainerType = UiContainerType.Panel;
        }

        /// <summary>
        /// Unlike the two scroll-disabling flags, Scrollable has no DefaultValue, so it is written
        /// to XML even when false.
        /// </summary>
        [XmlAttribute]
        [Description("Włącz pasek przewijania")]
        public bool Scrollable { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Wyłącz przewijanie w pionie")]
        public bool DisableVerticalScroll { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Wyłącz przewijanie w poziomie")]
        public bool DisableHorizontalScroll { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Załaduj zakładkę przy wyświetleniu")]
        public bool LazyLoad { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool RefreshOnShow { get; set; }

        public override bool CanCreate => true;

        public override bool CanRead => true;

        public override bool CanUpdate => true;

        public override bool CanDelete => true;
    }
}
