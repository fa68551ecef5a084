/*
 * A group of child UI elements with an orientation, a view style and a header-changed
 * notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiLayoutGroup : UiControl
    {
        public delegate void HeaderChangedEventHandler(UiLayoutGroup layoutGroup);
        public event HeaderChangedEventHandler HeaderChanged;

        /// <summary>
        /// Raises HeaderChanged for the group passed in, which need not be this instance; with no
        /// subscribers nothing happens.
        /// </summary>
        public void OnHeaderChanged(UiLayoutGroup layoutGroup)
        {
            HeaderChanged?.Invoke(layoutGroup);
        }

        private List<UiElement> _children;

        public List<UiElement> Children
        {
            // The list is created on first read, so callers and XmlSerializer never see null, even
            // after Children has been set to null.
            get => _children ?? (_children = new List<UiElement>());
            set => _children = value;
        }

        [XmlAttribute]
        [Description("Orientacja")]
        public UiOrientation Orientation { get; set; }

        [XmlAttribute]
        [Description("Widok")]
        public GroupBoxView View { get; set; }
    }
}
