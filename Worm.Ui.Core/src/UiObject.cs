/*
 * Describes an object-picking control: which buttons it offers, its selection style, list ordering
 * and refresh trigger, and the values to apply when a new object is added from it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiObject : UiObjectBase
    {
        /// <summary>
        /// DetailsButton and Style match their DefaultValue; ListButton has none, so its true value
        /// is written to XML on every save.
        /// </summary>
        public UiObject()
        {
            DetailsButton = true;
            ListButton = true;
            Style = UiObjectStyle.ButtonEdit;
        }

        [XmlAttribute]
        [Description("Możliwość dodawania obiektów")]
        public bool AddButton { get; set; }

        [XmlAttribute]
        [Description("Możliwość wyboru obiektów z listy")]
        public bool ListButton { get; set; }

        [XmlAttribute]
        [Description("Możliwość czyszczenia wartości")]
        public bool DelButton { get; set; }

        [XmlAttribute]
        [DefaultValue(UiObjectStyle.ButtonEdit)]
        [Description("Styl wyboru")]
        public UiObjectStyle Style { get; set; }

        /// <summary>
        /// Keeps an empty OnAddDefaultValues list out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool OnAddDefaultValuesSpecified => OnAddDefaultValues.Any();

        [XmlAttribute]
        [Description("Sortuj według pola")]
        public string OrderBy { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        [Description("Możliwość pokazania szczegółów obiektu")]
        public bool DetailsButton { get; set; }

        [XmlAttribute]
        [Description("Wyzwalacz odświeżania listy")]
        public string UpdateItemsByContext { get; set; }

        [XmlAttribute]
        [Description("Ustaw przy tworzeniu obiektu")]
        public string OnAdd { get; set; }

        /// <summary>
        /// Starts empty rather than null, which the Specified check above relies on.
        /// </summary>
        public List<string> OnAddDefaultValues { get; set; } = new List<string>();
    }
}
