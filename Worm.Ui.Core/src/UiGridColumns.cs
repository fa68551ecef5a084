/*
 * Defines a pivot field and the small filter struct it holds. The field carries its placement,
 * sorting, grouping, summary and display settings plus a list of value filters. Every scalar is an
 * XML attribute, and Filters becomes child elements.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [System.Serializable]
    public class Field : UiColumnBase
    {
        /// <summary>
        /// Name has no initializer, so a new instance gets a name from
        /// StringExtension.GetUniqueName with the prefix NAME; when loading, a Name attribute in
        /// the XML then replaces it.
        /// </summary>
        public Field()
        {
            Width = 100.0;
            Height = 21.0;
            ShowTotals = true;
            if (string.IsNullOrEmpty(Name))
                Name = StringExtension.GetUniqueName("NAME");
        }

        [XmlAttribute]
        public UiFieldArea Area { get; set; }

        [XmlAttribute]
        public int AreaIndex { get; set; }

        [XmlAttribute]
        public UiSortOrder SortOrder { get; set; }

        [XmlAttribute]
        public UiAllowedAreas AllowedAreas { get; set; }

        [XmlAttribute]
        public UiGroupInterval GroupInterval { get; set; }

        [XmlAttribute]
        [DefaultValue(21)]
        public double Height { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string UnboundFieldName { get; set; }

        [XmlAttribute]
        public string FormatString { get; set; }

        [XmlAttribute]
        public string SortByField { get; set; }

        [XmlAttribute]
        public string SummaryType { get; set; }

        [XmlAttribute]
        public string SummaryDisplayType { get; set; }

        [XmlAttribute]
        public PivotFilterType FilterType { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool ShowTotals { get; set; }

        public List<PivotFilter> Filters = new List<PivotFilter>();
    }

    [System.Serializable]
    public struct PivotFilter
    {
        public PivotFilter(string value, string type)
        {
            // Assigns the whole struct first, because a struct constructor must fully assign its
            // fields before it can call property setters such as these.
            this = new PivotFilter();
            Value = value;
            Type = type;
        }

        [XmlAttribute]
        public string Value { get; set; }

        [XmlAttribute]
        public string Type { get; set; }
    }
}
