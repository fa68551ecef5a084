/*
 * Defines the view-side table model and the column, field and action descriptors that fill it.
 * Table holds header and footer lines of cells plus data rows, and a Row can carry visible cells,
 * hidden cells and nested rows; ChooseList is the same table with no row preselected. Column
 * descriptors derive through Column, Formatable and Bindable, whose Json.NET attributes fix the
 * serialized property order and omit default values. Column<T> and Field<T> add a Property
 * delegate that reads a cell value from an item, either from a compiled expression or by the
 * Binding name, and Action decides visibility per object from an expression.
 */
using System;
using System.Collections.Generic;
using Logistyka.Web.Extensions;
using Newtonsoft.Json;
using Worm.Ui.Core;

namespace Logistyka.Web.ViewModel
{
    public class Table : IElement
    {
        /// <summary>
        /// Headers and Footers hold one cell sequence per line, so a table can have several header
        /// or footer lines.
        /// </summary>
        public IList<IEnumerable<Cell>> Headers { get; } = new List<IEnumerable<Cell>>();
        public IList<IEnumerable<Cell>> Footers { get; } = new List<IEnumerable<Cell>>();
        public IList<Row> Rows { get; } = new List<Row>();

        public Table()
        {
            this.SelectFirst = true;
        }
        public string Name { get; set; }
        public string SelectorName { get; set; }
        public bool SelectFirst { get; set; }
        public string Class { get; set; }
        public bool AllowMulti { get; set; }
        public bool IsReadOnly { get; set; }
        public ITableFilter Filter { get; set; }
        public string Title { get; set; }
    }

    public class ChooseList : Table
    {
        public ChooseList()
        {
            this.SelectFirst = false;
        }
    }

    public class Row
    {
        public object Value { get; set; }
        public IEnumerable<Cell> Cells { get; set; } = new List<Cell>();
        public IEnumerable<Cell> HiddenCells { get; set; } = new List<Cell>();
        /// <summary>
        /// Child rows nested under this row, empty by default.
        /// </summary>
        public IEnumerable<Row> Rows = new List<Row>();
        /// <summary>
        /// Null, the default, means the row was set neither to selected nor to unselected.
        /// </summary>
        public bool? Selected { get; set; }

        public string Class { get; set; }
        public string FilterValue { get; set; }
    }

    public class Cell
    {
        public string Binding { get; set; }
        public string Class { get; set; }
        public object Value { get; set; }
        public string Style { get; set; }
        public int ColSpan { get; set; }
        public bool AllowInput { get; set; }
    }

    /// <summary>
    /// _field is filled only by the expression constructor of Column&lt;T&gt;, while Property is
    /// the delegate that reads a value from an item.
    /// </summary>
    public class FieldBase<T> : Column
    {
        protected System.Linq.Expressions.Expression<Func<T, object>> _field;

        /// <summary>
        /// Pole, z którego zostanie pobrana wartość, wykorzystywany do pobrania
        /// wartości podczas renderowania wartości w kolumnie
        /// </summary>
        public Func<T, object> Property { get; set; }
    }

    /// <summary>
    /// Kolumna pozwalająca na renderowanie przycisku na podstawie wartości z innej kolumnie
    /// </summary>
    public class Field<T> : FieldBase<T>
    {
        public int? Column { get; }

        /// <summary>
        /// Przycisk generowany na podstawie wartości w kolumnie
        /// </summary>
        public Button Button { get; }

        /// <summary>
        /// The Property delegate reads this object's Binding when it runs, so a later change to
        /// Binding alters it. With an empty Binding, the whole item is formatted with the source
        /// field's Format; otherwise the member named by Binding is read.
        /// </summary>
        public Field(Field field)
        {
            Binding = field.Binding;
            Header = field.Header;
            Property = m =>
            {
                if (string.IsNullOrEmpty(Binding))
                    return Worm.TypeHelper.Format(m, field.Format);

                return Worm.TypeHelper.GetMemberValue(m, Binding);
            };
            this.Column = field.Column;
            this.Button = field.Button;
        }
    }

    public class Column<T> : FieldBase<T>
    {
        public Column()
        {
            this.Sort = UiSortOrder.None;
        }

        /// <summary>
        /// Property is compiled once here; Binding is the member name, or null when
        /// GetMemberExpression finds no member.
        /// </summary>
        public Column(System.Linq.Expressions.Expression<Func<T, object>> field, string header, string htmlClass = "", ColumnSummary summary = ColumnSummary.None, bool allowInput = false) : this()
        {
            _field = field;
            Property = _field.Compile();

            Binding = _field.GetMemberExpression()?.Member.Name;
            Header = header;
            HtmlClass = htmlClass;
            Summary = summary;
            AllowInput = allowInput;
        }

        /// <summary>
        /// Uses the same value lookup as Field&lt;T&gt; and copies the layout settings; HtmlClass
        /// and Row stay at their defaults, so HtmlClass is null here instead of an empty string.
        /// </summary>
        public Column(Column column) : this()
        {
            Binding = column.Binding;
            Header = column.Header;
            Property = m =>
            {
                if (string.IsNullOrEmpty(Binding))
                    return Worm.TypeHelper.Format(m, column.Format);

                return Worm.TypeHelper.GetMemberValue(m, Binding);
            };
            Width = column.Width;
            Sort = column.Sort;
            ColSpan = column.ColSpan;
            Summary = column.Summary;
            AllowInput = column.AllowInput;
            IsHidden = column.IsHidden;
        }

        public string HtmlClass { get; set; }

        public int Row { get; set; }
    }

    /// <summary>
    /// Column with no header or class that is flagged IsHidden; its Property still reads the value.
    /// </summary>
    public class HiddenColumn<T> : Column<T>
    {
        public HiddenColumn(System.Linq.Expressions.Expression<Func<T, object>> field)
            : base(field, "", "", ColumnSummary.None, false)
        {
            this.IsHidden = true;
        }
    }

    /// <summary>
    /// Zawiera właściwości do renderowania nagłówka kolumnyy tabeli
    /// </summary>
    public class Column : Formatable
    {
        public Column()
        {
            this.Sort = UiSortOrder.None;
        }
        /// <summary>
        /// DefaultValue combined with DefaultValueHandling.Ignore makes Json.NET omit each property
        /// while it equals its default, such as Width 0 or Sort None; Order continues after Binding
        /// (1), Header (2) and Format (3).
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, Order = 4)]
        public int Width { get; set; }

        /// <summary>
        /// StringEnumConverter writes Sort as its enum name rather than as a number.
        /// </summary>
        [System.ComponentModel.DefaultValue(UiSortOrder.None)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, Order = 5)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public UiSortOrder Sort { get; set; }

        [System.ComponentModel.DefaultValue(0)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, Order = 6)]
        public int ColSpan { get; set; }

        [System.ComponentModel.DefaultValue(ColumnSummary.None)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, Order = 7)]
        public ColumnSummary Summary { get; set; }

        [System.ComponentModel.DefaultValue(false)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, Order = 8)]
        public bool AllowInput { get; set; }

        [System.ComponentModel.DefaultValue(false)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, Order = 9)]
        public bool IsHidden { get; set; }
    }

    /// <summary>
    /// Zawiera właściwości dotyczące formatowania wartości.
    /// </summary>
    /// <remarks>Służy do specjalnego renderowania np. dat</remarks>
    public class Formatable : Bindable
    {
        [JsonProperty(Order = 3)]
        public string Format { get; set; }
    }

    public class Action : Bindable
    {
        /// <summary>
        /// Wyrażenie w języku Xslt zwrację true lub false, decydujące o widoczności przycisku
        /// Dostepne pola {result:TransientResult ; item: Obiekt liniii np. Package ; value: Wartość pola na lince
        /// </summary>
        [JsonProperty(Order = 3)]
        public string VisibleExp { get; set; }

        /// <summary>
        /// Built on first use from the property descriptors of the first object's type, then reused
        /// for every later object whatever its type.
        /// </summary>
        Worm.Ui.Core.UiExpressionEvaluator _isVisibleEvaluator;
        private Worm.Ui.Core.UiExpressionEvaluator GetIsVisibleEvaluator(Worm.IDbObject iDbObject)
        {
            return _isVisibleEvaluator ?? (_isVisibleEvaluator = new Worm.Ui.Core.UiExpressionEvaluator(System.ComponentModel.TypeDescriptor.GetProperties(iDbObject.GetType()), VisibleExp));
        }

        /// <summary>
        /// An empty expression means visible. An evaluation error is added to result and the action
        /// still counts as visible, so result must not be null when the expression can fail.
        /// </summary>
        public bool IsVisible(Worm.IDbObject obj, Worm.Result result)
        {
            if (string.IsNullOrEmpty(VisibleExp))
                return true;

            try
            {
                return GetIsVisibleEvaluator(obj).Fit(obj);
            }
            catch (Exception vex)
            {
                result.AddError($"Błąd w wyrażeniu VisibleExp akcji:'{this.Header}' Ex:{vex.Message}");
                return true;
            }
        }

        public List<ActionParameter> Parameters = new List<ActionParameter>();
    }

    /// <summary>
    /// Plain descriptor that Field&lt;T&gt; turns into a column with a Property delegate.
    /// </summary>
    public sealed class Field : Formatable
    {
        public int? Column { get; set; }
        public Button Button { get; set; }
    }

    public class Bindable
    {
        /// <summary>
        /// Powiązanie z polem/właściwością w obiekcie.Tym polem w interfejscie uzytkownika zostanie powiązana konkretna zmienna lub właściwość w interfejsie
        /// </summary>
        /// <remarks>Może by w postaci 'prop1.prop2.prop3'</remarks>
        [JsonProperty(Order = 1)]
        public string Binding { get; set; }

        /// <summary>
        /// Nagłówek, nazwa pola/kolumny
        /// </summary>
        [JsonProperty(Order = 2)]
        public string Header { get; set; }
    }

    public class ActionParameter
    {
        [JsonProperty(Order = 1)]
        public string Name { get; set; }
        [JsonProperty(Order = 2)]
        public string Value { get; set; }
    }

    public class PrefixField : Bindable
    {
        [JsonProperty(Order = 3)]
        public string Prefix { get; set; }

        [JsonIgnore]
        public int Value { get; set; }

        /// <summary>
        /// Only a positive Value counts, so 0 or a negative number means no value; Value and
        /// HasValue are both left out of JSON.
        /// </summary>
        [JsonIgnore]
        public bool HasValue => Value > 0;
    }
}
