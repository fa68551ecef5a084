/*
 * Defines an action element and its input parameters as XML-serializable settings. UiAction's
 * constructor sets the element type, toolbar placement, refresh mode and source defaults.
 * Parameters is written only when non-empty, through ParametersSpecified, and each ActionParameter
 * starts enabled.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiAction : UiActionBase
    {
        public UiAction()
        {
            Type = UiElementType.Action;
            Place = UiButtonPlace.Toolbar;
            RefreshMode = RefreshMode.DataSource;
            SourceType = ActionSourceType.DataContext;
            UseDataContext = false;
        }

        public UiMessage Message { get; set; }
        public List<ActionParameter> Parameters = new List<ActionParameter>();

        [XmlAttribute]
        public string UiCustomControlRef { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsNotGlobal { get; set; }

        /// <summary>
        /// Serialized as GetAllLines, so the XML name differs from the property name, and renaming
        /// the attribute changes which stored XML it reads.
        /// </summary>
        [XmlAttribute("GetAllLines")]
        [DefaultValue(false)]
        public bool UseAllLines { get; set; }

        /// <summary>
        /// Stored under the attribute name UseContext. False is both the constructor value and the
        /// DefaultValue, so the attribute is written only when true.
        /// </summary>
        [XmlAttribute("UseContext")]
        [DefaultValue(false)]
        public bool UseDataContext { get; set; }

        [XmlAttribute]
        public UiActionType ActionType { get; set; }

        [XmlAttribute]
        public string Namespace { get; set; }

        [XmlAttribute]
        public string ScriptName { get; set; }

        /// <summary>
        /// There is no DefaultValue here, so XmlSerializer always writes RefreshMode and
        /// SoftRefresh, even at their constructor values.
        /// </summary>
        [XmlAttribute]
        public RefreshMode RefreshMode { get; set; }

        [XmlAttribute]
        public bool SoftRefresh { get; set; }

        [XmlAttribute]
        [DefaultValue(ActionSourceType.DataContext)]
        public ActionSourceType SourceType { get; set; }

        [XmlIgnore]
        public UiScript Script { get; set; }

        [XmlIgnore]
        public bool ParametersSpecified
        {
            // XmlSerializer checks this to decide whether to write Parameters, so an empty list is
            // omitted.
            get { return Parameters.Any(); }
        }
    }

    [System.Serializable]
    public class ActionParameter
    {
        public ActionParameter()
        {
            // IsEnabled has no DefaultValue, so it is always written. A parameter read from XML
            // without the attribute keeps this true.
            IsEnabled = true;
        }

        [XmlAttribute]
        public ActionControlType ControlType { get; set; }

        [XmlAttribute]
        public string ParameterType { get; set; }

        [XmlAttribute]
        public string Context { get; set; }

        [XmlAttribute]
        public string Binding { get; set; }

        [XmlAttribute]
        public string Text { get; set; }

        [XmlAttribute]
        public bool IsEnabled { get; set; }
    }
}
