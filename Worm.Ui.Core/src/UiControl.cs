/*
 * Defines XML-serializable UI element types: bound controls, column settings, combo values, report
 * queries, and the auto-filter clause kinds. Controls carry their binding path and text as XML
 * attributes. Cast converts a control to another control type by copying its readable and writable
 * properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Kontrolka powiązana z właściwością obiektu
    /// </summary>
    [Serializable]
    public class UiControl : UiElement
    {
        public UiControl()
        {
            // Subclass constructors run after this one, so they can replace Item with their own
            // element type.
            Type = UiElementType.Item;
        }

        /// <summary>
        /// Ścieżka do właściwości obiektu
        /// </summary>
        [XmlAttribute]
        [Description("Powiązanie")]
        public string Binding { get; set; }

        /// <summary>
        /// Opis kontrolki
        /// </summary>
        [XmlAttribute]
        [Description("Tekst")]
        public string Text { get; set; }

        /// <summary>
        /// Tworzy kontrolkę podanego typu z tymi samymi ustawieniami elementu
        /// </summary>
        public virtual UiControl Cast(Type type)
        {
            // type must derive from UiControl and have a public parameterless constructor,
            // otherwise creation or the cast throws.
            var control = (UiControl) Activator.CreateInstance(type);
            // Only properties visible on UiControl are copied. Properties that exist only on the
            // target type keep their defaults, and those that exist only on this object's subclass
            // are dropped. Indexers are skipped because GetValue needs index arguments.
            foreach (var property in typeof(UiControl).GetProperties())
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                    property.SetValue(control, property.GetValue(this));
            }
            // The copy is attached to the same container as the source.
            control.Container = Container;
            return control;
        }
    }

    /// <summary>
    /// Wspólne ustawienia kolumny listy i pola tabeli przestawnej
    /// </summary>
    [Serializable]
    public class UiColumnBase
    {
        /// <summary>
        /// Column and pivot field settings are not UiControl subclasses, so they declare their own
        /// Binding and Text.
        /// </summary>
        [XmlAttribute]
        [Description("Powiązanie")]
        public string Binding { get; set; }

        [XmlAttribute]
        [Description("Tekst")]
        public string Text { get; set; }

        [XmlAttribute]
        [Description("Szerokość")]
        public double Width { get; set; }

        /// <summary>
        /// Typ kolumny niezwiązanej (nazwa DevExpress.Data.UnboundColumnType)
        /// </summary>
        [XmlAttribute]
        [Description("Typ kolumny niezwiązanej")]
        public string UnboundType { get; set; }
    }

    [Serializable]
    public class UiCustomControl : UiControl
    {
    }

    [Serializable]
    public class UiComboBoxValue
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild values when reading.
        /// </summary>
        public UiComboBoxValue()
        {
        }

        public UiComboBoxValue(string value, string text)
        {
            Value = value;
            Text = text;
        }

        [XmlAttribute]
        public string Value { get; set; }

        [XmlAttribute]
        public string Text { get; set; }
    }

    [Serializable]
    public class UiExpressionEditor : UiLabeledControl
    {
    }

    [Serializable]
    public class UiDatePicker : UiLabeledControl
    {
    }

    [Serializable]
    public class UiDateTimePicker : UiDatePicker
    {
    }

    [Serializable]
    public class UiCheckBox : UiLabeledControl
    {
    }

    [Serializable]
    public class UiComboBox : UiLabeledControl
    {
    }

    /// <summary>
    /// Zapytanie raportu
    /// </summary>
    [Serializable]
    public class UiQuery
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// The query text is serialized as element content, not as an attribute like Name.
        /// </summary>
        [XmlElement]
        public string Query { get; set; }
    }

    /// <summary>
    /// Rodzaj warunku auto filtra kolumny
    /// </summary>
    public enum UiClauseType
    {
        /// <summary>
        /// None is the enum's default value 0, so an unset clause means no condition.
        /// </summary>
        None,
        Equals,
        DoesNotEqual,
        Less,
        LessOrEqual,
        Greater,
        GreaterOrEqual,
        Like,
        NotLike,
        Contains,
        DoesNotContain,
        BeginsWith,
        EndsWith
    }

    /// <summary>
    /// Lista, z którą współpracuje kontrolka użytkownika
    /// </summary>
    public interface IDataGrid
    {
    }
}
