/*
 * Describes a serializable toolbar action. FileName, UitType, UitActionContext and UitTemplateName
 * are saved as XML attributes. ShortFileName is not serialized and is always derived from
 * FileName. Copies are made through the copy constructor, which Clone also uses.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.IO;

namespace Worm.Ui.Core
{
    [Serializable]
    public class UitAction : UiActionBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Every new instance starts as a UitAction element placed on the toolbar.
        /// </summary>
        public UitAction() 
        {
            Type = UiElementType.UitAction;
            Place = UiButtonPlace.Toolbar;
        }
        
        /// <summary>
        /// Copies only the properties assigned below, so any other state stays at its default.
        /// </summary>
        public UitAction(UitAction uitAction)
        {
            this.Type = uitAction.Type;
            this.Place = uitAction.Place;
            this.FileName = uitAction.FileName;
            this.Name = uitAction.Name;
            this.UitActionContext = uitAction.UitActionContext;
            this.UitTemplateName = uitAction.UitTemplateName;
            this.UitType = uitAction.UitType;
            this.Text = uitAction.Text;
        }
        
        [XmlAttribute]
        public string FileName { get; set; }
        [XmlAttribute]
        public UitType UitType { get; set; }
        [XmlAttribute]
        public UitActionContext UitActionContext { get; set; }
        [XmlAttribute]
        public string UitTemplateName { get; set; }

        /// <summary>
        /// Includes the leading dot, for example "a/b.tt" gives ".tt".
        /// </summary>
        private string Extension
        {
            get
            {
                return Path.GetExtension(FileName);
            }
        }

        [XmlIgnore]
        public string ShortFileName
        {
            get
            {
                // For kinds other than SingleFile, the whole FileName is returned unchanged.
                if (UitType != UitType.SingleFile)
                    return FileName;

                return Path.GetFileNameWithoutExtension(FileName);
            }
            // Only SingleFile actions are changed, keeping the directory and extension: with
            // FileName "a/b.tt" and value "c", FileName becomes "a/c.tt". No change notice is
            // raised.
            set
            {
                string dictionaryName = Path.GetDirectoryName(FileName) ?? string.Empty;
                if (UitType == UitType.SingleFile)
                    FileName = Path.Combine(dictionaryName, value + Extension);
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// No setter here calls this, so callers must raise notices themselves.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Returns the copy as an object, so callers must cast it back to UitAction.
        /// </summary>
        public object Clone()
        {
            return new UitAction(this);
        }
    }
}
