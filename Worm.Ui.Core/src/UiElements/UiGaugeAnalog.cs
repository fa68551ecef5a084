/*
 * Describes an analog gauge element that reads its start, end and current values from named data
 * columns. It is serialized to XML like the other UI elements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Worm.Ui.Core.UiElements;

namespace Worm.Ui.Core.UiElements
{
    public class UiGaugeAnalog : UiGrid
    {
        public UiGaugeAnalog()
        {

        }
        public override List<UiGridView> SubViews { get; set; }
        /// <summary>
        /// Each XmlAttribute property is written as an attribute on the element rather than as a
        /// child node.
        /// </summary>
        [XmlAttribute]
        [Description("Model wskaźnika")]
        public AnalogGaugeType GaugeType { get; set; }
        [XmlAttribute]
        [Description("Model wskaźnika")]
        public GaugeModel GaugeModel { get; set; }
        [XmlAttribute]
        [Description("Typ wskaźnika kołowego")]
        public CircularGaugeType CircularGaugeType { get; set; }
        [XmlAttribute]
        [Description("Nazwa kolumny, z której pobierana jest początkowa wartość")]
        public String StartColumn { get; set; }
        [XmlAttribute]
        [Description("Nazwa kolumny, z której pobierana jest końcowa wartość")]
        public String EndColumn { get; set; }
        [XmlAttribute]
        [Description("Nazwa kolumny, z której pobierana jest aktualna wartość")]
        public String CurrentColumn { get; set; }
        /// <summary>
        /// Because of DefaultValue(false), XmlSerializer omits this attribute when ShowPercent is
        /// false.
        /// </summary>
        [XmlAttribute]
        [Description("Pokazuje wartości wyrażone w procentach")]
        [DefaultValue(false)]
        public Boolean ShowPercent { get; set; }
        [XmlAttribute]
        [Description("Pozycja tytułu wskaźnika")]
        public LabelPostion LabelPostion { get; set; }
        [XmlAttribute]
        [Description("Tytuł wskaźnika")]
        public String Title { get; set; }

        /// <summary>
        /// Runs the base defaults first, so the 300 by 300 size replaces whatever size they set.
        /// </summary>
        public override void SetDefaultValues()
        {
            base.SetDefaultValues();
            Width = "300";
            Height = "300";
        }
    }
}
