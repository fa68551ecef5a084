/*
 * A named, saveable arrangement of grid columns with a column filter and a flag marking it as its
 * grid's default view.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Lets XmlSerializer write and read Column and Field entries in the UiColumnBase list with
    /// their concrete types.
    /// </summary>
    [XmlInclude(typeof(Column))]
    [XmlInclude(typeof(Field))]
    public class UiGridView
    {
        [XmlAttribute]
        [Description("Nazwa podwidoku")]
        public string Name { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Domyślny podwidok")]
        public bool IsDefault { get; set; }

        [XmlAttribute]
        [Description("Filtr kolumn")]
        public string GridFilter { get; set; }

        public List<UiColumnBase> Columns { get; } = new List<UiColumnBase>();
    }
}
