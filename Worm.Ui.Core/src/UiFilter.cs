/*
 * Stores list filters and report parameters as XML attributes. Each filter has a generated unique
 * name, a binding, a text expression such as "Between(1,5)", and display and value-source options.
 * Expression arguments and pre-filter creation are delegated to PreFilterParser. Value packs
 * Expression and IsEnabled into one string for storing remembered parameter values. IsReport is
 * derived from an explicit flag, from a data-set name, or from the owning container.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Definicja filtra listy lub parametru raportu, np. Expression = "Equals(5)"
    /// </summary>
    [Serializable]
    public class UiFilter
    {
        /// <summary>
        /// This is only the explicit flag; the IsReport property combines it with other conditions.
        /// </summary>
        private bool _isReport;

        public UiFilter()
        {
            IsEnabled = true;
            // Every new filter gets a generated "FLT_"-prefixed name. When XmlSerializer reads a
            // filter it runs this constructor, then overwrites Name with the stored attribute.
            Name = StringExtension.GetUniqueName("FLT_");
        }

        /// <summary>
        /// Chains to the default constructor, so IsEnabled is true and Name is generated before the
        /// arguments are applied. isReport is written to the field directly.
        /// </summary>
        public UiFilter(string binding, string text, string expression, string fieldType, bool isReport) : this()
        {
            Binding = binding;
            Text = text;
            Expression = expression;
            FieldType = fieldType;
            _isReport = isReport;
        }

        [XmlAttribute]
        [Description("Nazwa filtra")]
        public string Name { get; set; }

        [XmlAttribute]
        [Description("Powiązanie")]
        public string Binding { get; set; }

        [XmlAttribute]
        [Description("Tekst")]
        public string Text { get; set; }

        /// <summary>
        /// Funkcja filtra z argumentami, np. Between(1,5)
        /// </summary>
        [XmlAttribute]
        [Description("Wyrażenie")]
        public string Expression { get; set; }

        [XmlAttribute]
        [Description("Typ filtra")]
        public UiFilterType Type { get; set; }

        /// <summary>
        /// The constructor also sets true, so when the serializer omits a default-valued attribute
        /// the filter still reads back as enabled.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(true)]
        [Description("Włączony")]
        public bool IsEnabled { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Ukryty")]
        public bool IsHidden { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Ukryj operator w opisie")]
        public bool HideOperatorInLabel { get; set; }

        /// <summary>
        /// Nazwa typu wartości filtra (raport, skrypt)
        /// </summary>
        [XmlAttribute]
        [Description("Typ pola")]
        public string FieldType { get; set; }

        [XmlAttribute]
        [Description("Wartość domyślna")]
        public string DefaultValue { get; set; }

        [XmlAttribute]
        [Description("Wyświetlana wartość")]
        public string DisplayValue { get; set; }

        [XmlAttribute]
        [Description("Źródło wartości")]
        public ValuesType ValuesType { get; set; }

        [XmlAttribute]
        [Description("Zapamiętywanie wartości")]
        public SaveParamMode SaveValueMode { get; set; }

        [XmlAttribute]
        [Description("Typ obiektu wartości")]
        public string ObjectType { get; set; }

        [XmlAttribute]
        [Description("Pole wyświetlane")]
        public string FieldName { get; set; }

        [XmlAttribute]
        [Description("Pole wartości")]
        public string FieldValue { get; set; }

        /// <summary>
        /// Runtime links that are not serialized. They are set after load and feed the IsReport
        /// getter.
        /// </summary>
        [XmlIgnore]
        public UiContainer Container { get; set; }

        [XmlIgnore]
        public string DataSetName { get; set; }

        /// <summary>
        /// Filtr parametru raportu (bez obiektu listy)
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsReport
        {
            // True if any one of three holds: the explicit flag is set, DataSetName is non-null,
            // or the container is a report. Example: with the flag false and DataSetName "Sales",
            // the getter returns true. Setting false cannot override the other two conditions.
            get { return _isReport || DataSetName != null || (Container?.IsReport ?? false); }
            set { _isReport = value; }
        }

        /// <summary>
        /// Argumenty wyrażenia, np. "1,5" dla Between(1,5)
        /// </summary>
        [XmlIgnore]
        public string ExpressionArguments
        {
            get { return PreFilterParser.GetExpressionArguments(this); }
            set { PreFilterParser.SetExpressionArguments(this, value); }
        }

        /// <summary>
        /// Zapamiętywana wartość: wyrażenie i włączenie, rozdzielone "&amp;&amp;&amp;"
        /// </summary>
        [XmlIgnore]
        public string Value
        {
            // Example: Expression "Equals(5)" with IsEnabled true gives "Equals(5)&&&True",
            // because bool converts to "True" or "False".
            get { return Expression + "&&&" + IsEnabled; }
            set
            {
                // A null value is treated as an empty string, so Expression becomes "".
                var parameterValue = value ?? "";
                bool isEnabled;
                // Text without the separator is taken entirely as the expression, and IsEnabled
                // keeps its current value.
                if (!parameterValue.Contains("&&&"))
                {
                    Expression = parameterValue;
                    return;
                }
                // SplitParameterValue may shorten parameterValue and reports the enabled flag.
                // When it returns true, the setter leaves both Expression and IsEnabled unchanged.
                if (Reports.DataSet.SplitParameterValue(ref parameterValue, out isEnabled))
                    return;
                Expression = parameterValue;
                IsEnabled = isEnabled;
            }
        }

        public FilterBase CreatePreFilter()
        {
            return PreFilterParser.CreateFilter(this);
        }

        public override string ToString()
        {
            // Null parts concatenate as empty. Example: Text "Amount" with Expression "Equals(5)"
            // gives "Amount Equals(5)".
            return Text + " " + Expression;
        }
    }

    /// <summary>
    /// Warunek skryptowy filtra: tekst warunku, nazwa parametru i jego wartość
    /// </summary>
    public class FilterValues
    {
        /// <summary>
        /// Public fields, not properties, so XmlSerializer attributes and the DefaultValue handling
        /// used elsewhere do not apply here.
        /// </summary>
        public string Script;
        public string Parameter;
        public TypedValue Value;
    }

    /// <summary>
    /// Pozycja wielowartościowa (klucz, wartość) słownika lub parametru
    /// </summary>
    [Serializable]
    public class MultiValueItem
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        public override string ToString()
        {
            // Shows the Value, not the Key, wherever the item is converted to text.
            return Value;
        }
    }
}
