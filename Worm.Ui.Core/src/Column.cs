/*
 * Describes one grid column as an XML-serializable settings object. Attributes carry display,
 * filter, grouping, summary and popup settings, while properties marked XmlIgnore hold runtime
 * data such as the bound property name and type. Where the constructor sets a value that also has
 * a matching DefaultValue, XmlSerializer leaves that attribute out until the value changes. Flags
 * such as HasMask, IsProgress and IsDbObject are recomputed on each read from other properties.
 * AutoFilterCriteria wraps a serialized backing field as a nullable value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [Serializable]
    [DebuggerDisplay("{PropertyName}")]
    public class Column : UiColumnBase
    {
        private List<FormattingRule> _formattingRules;
        /// <summary>
        /// Public backing field for AutoFilterCriteria, written under the XML attribute name
        /// AutoFilterCriteria. XmlSerializer cannot write a nullable enum as an attribute, so this
        /// non-nullable field carries the stored value.
        /// </summary>
        [XmlAttribute("AutoFilterCriteria")]
        [DefaultValue(UiClauseType.None)]
        public UiClauseType AutoFilterCriteriaBack;

        public Column()
        {
            Chooser = UiColumnChooserType.Lookup;
            FilterPopupMode = UiFilterPopupMode.List;
            AllowDelButton = false;
            PopupMaxHeight = 600;
            PopupMaxWidth = 800;
            // -1 matches the DefaultValue on GroupIndex, so an ungrouped column writes no
            // GroupIndex attribute.
            GroupIndex = -1;
            Width = 120;
        }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsReadonly { get; set; }

        [XmlAttribute]
        public string Context { get; set; }

        [XmlAttribute]
        public string Mask { get; set; }

        [XmlAttribute]
        public string Cast { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string TotalSummary { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string GroupSummary { get; set; }

        [XmlAttribute]
        public string SortOrder { get; set; }

        [XmlAttribute]
        [DefaultValue(-1)]
        public int GroupIndex { get; set; }

        [XmlAttribute]
        public string Filter { get; set; }

        [XmlAttribute]
        [DefaultValue(UiColumnGroupInterval.Default)]
        public UiColumnGroupInterval GroupInterval { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string ProgressBinding { get; set; }

        [XmlIgnore]
        public bool IsProgress
        {
            // A column counts as a progress column whenever ProgressBinding holds any non-empty
            // text.
            get { return !string.IsNullOrEmpty(ProgressBinding); }
        }

        [XmlIgnore]
        public bool IsFeature { get; set; }
        [XmlIgnore]
        public bool IsNativeFeature { get; set; }
        [XmlIgnore]
        public bool IsIndexed { get; set; }

        [XmlIgnore]
        public bool HasMask
        {
            get { return !string.IsNullOrEmpty(Mask); }
        }

        [XmlIgnore]
        public bool HasFilter
        {
            get { return !string.IsNullOrEmpty(Filter); }
        }

        /// <summary>
        /// Not serialized, so it stays unset after deserialization until code assigns it.
        /// IsDbObject and IsSubjectIface pass it straight to their helpers on every read.
        /// </summary>
        [XmlIgnore]
        public Type PropertyType { get; set; }

        [XmlIgnore]
        public bool IsDbObject
        {
            get { return TypeHelper.IsDbObject(PropertyType); }
        }

        [XmlIgnore]
        public bool IsSubjectIface
        {
            get { return UiHelper.IsSubjectIface(PropertyType); }
        }

        [XmlIgnore]
        public string PropertyName { get; set; }

        [XmlAttribute]
        [DefaultValue(UiFilterPopupMode.List)]
        public UiFilterPopupMode FilterPopupMode { get; set; }

        [XmlAttribute]
        [DefaultValue(UiColumnChooserType.Lookup)]
        public UiColumnChooserType Chooser { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool AllowDelButton { get; set; }

        [XmlAttribute]
        [DefaultValue(800d)]
        public double PopupMaxWidth { get; set; }

        [XmlAttribute]
        [DefaultValue(600d)]
        public double PopupMaxHeight { get; set; }

        [XmlAttribute]
        public string FeatureKey { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool AllowSpin { get; set; }
        
        public List<FormattingRule> FormattingRules
        {
            // The list is created on first read, so the getter never returns null, even after the
            // setter was given null.
            get { return _formattingRules ?? (_formattingRules = new List<FormattingRule>()); }
            set { _formattingRules = value; }
        }

        [XmlIgnore]
        public bool FormattingRulesSpecified
        {
            // XmlSerializer reads this XxxSpecified member to decide whether to write
            // FormattingRules, so an empty list is left out. Reading it also creates the list if
            // needed.
            get { return FormattingRules.Any(); }
        }

        [XmlIgnore]
        public UiClauseType? AutoFilterCriteria
        {
            get
            {
                // The enum's zero value stands for no criteria. A stored zero reads back as null,
                // and assigning null stores zero again, so the two forms round-trip.
                if (AutoFilterCriteriaBack != default(UiClauseType))
                    return AutoFilterCriteriaBack;
                return null;
            }
            set { AutoFilterCriteriaBack = value.GetValueOrDefault(); }
        }
        
        /// <summary>
        /// Not serialized. Each instance takes a name from StringExtension.GetUniqueName with
        /// prefix col when it is built, so a deserialized column does not keep a saved name.
        /// </summary>
        [XmlIgnore]
        public string Name = StringExtension.GetUniqueName("col");
    }
}
