/*
 * Describes a chart attached to a control: a series type and a set of display flags, each written
 * by XmlSerializer as an XML attribute.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    public class UiChart : UiControl
    {
        /// <summary>
        /// ShowLegend starts true but has no DefaultValue, so XmlSerializer writes it on every
        /// save; the other flags start false.
        /// </summary>
        public UiChart()
        {
            ShowLegend = true;
        }

        [XmlAttribute]
        [Description("Wykres widoczny")]
        public bool Visible { get; set; }

        /// <summary>
        /// Kept as free text; nothing here checks it against a set of series types.
        /// </summary>
        [XmlAttribute]
        [Description("Typ wykresu")]
        public string SeriesType { get; set; }

        [XmlAttribute]
        [Description("Pokazuj etykiety wartości")]
        public bool ShowPointLabels { get; set; }

        [XmlAttribute]
        [Description("Tylko dla zaznaczonych")]
        public bool SelectionOnly { get; set; }

        [XmlAttribute]
        [Description("Serie na podstawie kolumn")]
        public bool ProvideDataByColumns { get; set; }

        [XmlAttribute]
        [Description("Pokazuj legendę")]
        public bool ShowLegend { get; set; }

        [XmlAttribute]
        [Description("Pokazuj podsumownia wierszy")]
        public bool ShowChartRowTotals { get; set; }

        [XmlAttribute]
        [Description("Pokazuj podsumownia kolumn")]
        public bool ShowChartColumnTotals { get; set; }

        [XmlAttribute]
        [Description("Zawsze pokazuj poziom 0")]
        public bool ShowZeroLevel { get; set; }
    }
}
