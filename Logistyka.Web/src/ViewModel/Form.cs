/*
 * Builds server-side form view models with a fluent API: a Form<T> holds a model and collects
 * FormField<T> and FormButton<T> entries that a view later reads. Each field copies the form's
 * Model when it is created, so Model has to be assigned before Field is called, and a later
 * reassignment of Model does not reach fields already added. Field settings such as visibility,
 * info text, validation and the item list are stored as delegates and evaluated against that
 * copied model when they are read. Form.Validate runs every field's validator and merges the
 * results, and TableBuilder<T> turns a field's item list into a Table element.
 */
using System;
using System.Collections.Generic;
using Logistyka.Web.Controllers;
using Logistyka.Web.Extensions;
using Worm;

namespace Logistyka.Web.ViewModel
{
    /// <summary>
    /// Untyped base holding fields, buttons and display texts, so views and Validate can work
    /// without knowing the model type.
    /// </summary>
    public abstract class Form
    {
        public IList<IFormField> Fields { get; } = new List<IFormField>();
        public IList<IFormButton> Buttons { get; } = new List<IFormButton>();
        public string Title { get; set; }
        /// <summary>
        /// Info and Module start with the same text; Info is virtual so a subclass can compute it
        /// instead.
        /// </summary>
        public virtual string Info { get; set; } = "Rejestracja";
        /// <summary>
        /// Outside this assembly the navigation captions can only be changed by a subclass, or
        /// through GetNextButton and GetPrevButton on Form&lt;T&gt;.
        /// </summary>
        public string NextButton { get; protected internal set; } = "Dalej";
        public string PrevButton { get; protected internal set; } = "Wstecz";
        public string ReturnUrl { get; set; }
        public string Module { get; set; } = "Rejestracja";

        protected Form() { }

        /// <summary>
        /// Merges every field's result into one Result, hidden and non-rendered fields included;
        /// with no fields an empty Result is returned.
        /// </summary>
        public Result Validate()
        {
            Result result = new Result();
            Fields.ForEach(f => result.Append(f.Validate()));
            return result;
        }
    }

    /// <summary>
    /// Typed form whose Model is the object that every field delegate is evaluated against.
    /// </summary>
    public sealed class Form<T> : Form where T : class
    {
        public T Model { get; set; }

        /// <summary>
        /// The new field copies the current Model reference, so set Model first; if the expression
        /// is not a member access, the field gets no Name or Type.
        /// </summary>
        public FormField<T> Field(System.Linq.Expressions.Expression<Func<T, object>> property)
        {
            var field = new FormField<T>(property, this);
            Fields.Add(field);
            return field;
        }

        /// <summary>
        /// Button adds to navigation, MenuButton to the menu, ActionButton to content with a URL
        /// and no value, and OptionsButton to options with both optional; each goes through
        /// AddButton and is returned so the caller can configure it.
        /// </summary>
        public FormButton<T> Button(string content, string value)
        {
            return AddButton(content, value, "", ButtonPlace.Navigation);
        }

        public FormButton<T> MenuButton(string content, string value)
        {
            return AddButton(content, value, "", ButtonPlace.Menu);
        }

        public FormButton<T> ActionButton(string content, string url)
        {
            return AddButton(content, "", url, ButtonPlace.Content);
        }

        public FormButton<T> OptionsButton(string content, string value = null, string url = null)
        {
            return AddButton(content, value, url, ButtonPlace.Options);
        }

        /// <summary>
        /// The URL is applied only when it is non-empty, so Button and MenuButton, which pass an
        /// empty string, never get one, and OptionsButton gets one only when url is given.
        /// </summary>
        private FormButton<T> AddButton(string content, string value, string url, ButtonPlace buttonPlace)
        {
            var button = new FormButton<T>(content, value, this) { Place = buttonPlace };
            if (!string.IsNullOrEmpty(url)) button.SetUrl(url);
            Buttons.Add(button);
            return button;
        }

        /// <summary>
        /// The caption is computed once from the current Model, here and in GetNextButton, so Model
        /// must already be set and later model changes do not update it.
        /// </summary>
        public void GetPrevButton(Func<T, string> func)
        {
            PrevButton = func(Model);
        }

        public void GetNextButton(Func<T, string> func)
        {
            NextButton = func(Model);
        }

        /// <summary>
        /// Title then carries HTML markup rather than plain text.
        /// </summary>
        public void SetTitle(string title)
        {
            Title = "<span class=\"subcolor\">" + title + "</span>";
        }
    }

    /// <summary>
    /// One form input bound to a model property through an expression; the fluent setters only
    /// record options, and most getters evaluate the stored delegates against Model each time they
    /// are read.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name}: {Value}")]
    public class FormField<T> : IFormField where T : class
    {
        private T Model { get; }

        public string Name { get; private set; }
        /// <summary>
        /// Evaluated on every read with the predicate from RenderIf; the default predicate always
        /// returns true.
        /// </summary>
        public bool IsVisible => _isVisible(Model);
        public bool Send { get; private set; } = true;

        /// <summary>
        /// Compiles the expression on every read and invokes it on the copied model; with a null
        /// Model, a member access such as m =&gt; m.Id throws.
        /// </summary>
        public object Value => _property.Compile().Invoke(Model);

        /// <summary>
        /// Built on first read from the item source and selector name evaluated at that moment,
        /// then cached, so AvailableValues calls after the first read have no effect; without a
        /// builder it stays null and the build is retried on the next read.
        /// </summary>
        public IElement Element => _element ?? (_element = _elementBuilder?.Build(Name, _itemSource?.Invoke(Model), _selectorName?.Invoke(Model)));

        public bool IsHidden { get; private set; }
        public bool IsReadOnly { get; private set; }
        public bool IsKeyboardDisabled { get; private set; }
        public string Prefix { get; private set; }
        public IFormField ScanField { get; private set; }

        /// <summary>
        /// Type of the bound member, or null when the expression does not resolve to a member.
        /// </summary>
        public Type Type => _property.GetMemberExpression()?.Type;

        public string HtmlClass { get; private set; }
        public Button Button { get; private set; }
        public bool SelfSubmit { get; private set; }
        public bool ShowItems { get; private set; }
        public int Column { get; set; }

        /// <summary>
        /// Dodatkowy opisnad polem formularza
        /// </summary>
        public string Info
        {
            // A function set by WithInfo(Func) wins; if it returns null, the static text from
            // WithInfo(string) is used.
            get => _infoFunc?.Invoke(Model) ?? _info;
            private set => _info = value;
        }

        /// <summary>
        /// Etykieta/Nazwa pola
        /// </summary>
        public string Label
        {
            get
            {
                // With no label, or an empty one, the name that GetName derives from the
                // expression is used and cached.
                if (!string.IsNullOrEmpty(_label)) return _label;
                _label = _property.GetName();
                return _label;
            }
            private set
            {
                _label = value;
            }
        }

        /// <summary>
        /// Wyświetla pole z formatem DisplayFormatAttribute
        /// </summary>
        public string DisplayFormat
        {
            get
            {
                // A flag rather than a null check, so that a null format is also looked up only
                // once.
                if (!_isDisplaySet)
                {
                    _displayFormat = _property.GetDisplayFormat();
                    _isDisplaySet = true;
                }
                return _displayFormat;
            }
        }

        /// <summary>
        /// Defaults are an empty Result and always visible, so fields without WithValidate or
        /// RenderIf need no setup.
        /// </summary>
        private Func<T, Result> _validate = arg => new Result();
        private Func<T, bool> _isVisible = arg => true;
        private readonly System.Linq.Expressions.Expression<Func<T, object>> _property;

        /// <summary>
        /// Called by Form&lt;T&gt;.Field; it takes the parent's Model as it is at this moment, not
        /// a live link to the form.
        /// </summary>
        internal FormField(System.Linq.Expressions.Expression<Func<T, object>> property, Form<T> parent)
        {
            Model = parent.Model;
            _property = property;
            Name = _property.GetMemberExpression()?.Member.Name;
        }

        /// <summary>
        /// Used by PrefixTrigger to build ScanField, a field that is kept only in that property.
        /// </summary>
        internal FormField(System.Linq.Expressions.Expression<Func<T, object>> property, T model)
        {
            Model = model;
            _property = property;
            Name = _property.GetMemberExpression()?.Member.Name;
        }

        public FormField<T> RenderIf(Func<T, bool> predicate)
        {
            _isVisible = predicate;
            return this;
        }

        public Result Validate()
        {
            return _validate(Model);
        }

        /// <summary>
        /// With a property, this creates a hidden, self-submitting companion field for that
        /// property that carries the prefix. It copies this field's keyboard setting as it is now,
        /// so call SetKeyboardDisabled first, and this field's own Prefix stays unchanged. Without
        /// a property, the prefix is set on this field. The companion's nested PrefixTrigger call
        /// has no property, so it takes the second branch.
        /// </summary>
        public FormField<T> PrefixTrigger(string prefix, System.Linq.Expressions.Expression<Func<T, object>> property = null)
        {
            if (property != null)
                ScanField = new FormField<T>(property, Model).Hidden().PrefixTrigger(prefix).SetKeyboardDisabled(IsKeyboardDisabled).WithSubmit();
            else
                Prefix = prefix;
            return this;
        }

        public FormField<T> Hidden()
        {
            IsHidden = true;
            return this;
        }

        public FormField<T> ReadOnly()
        {
            IsReadOnly = true;
            return this;
        }

        public FormField<T> SetName(string name)
        {
            Name = name;
            return this;
        }

        /// <summary>
        /// Wyłącza wpisywanie z klawiatury (np przy automatycznym skanowaniu), 
        /// USTAWIENIE SPOWODUJE NATYCHMIASTOWE WYSŁANIE FORMULARZA PO ZESKANOWANIU/USTAWIENIU WARTOŚCI w POLU
        /// </summary>
        /// <param name="disableKeyboardInput"></param>
        public FormField<T> SetKeyboardDisabled(bool disableKeyboardInput)
        {
            // Passing false leaves both flags unchanged, so this cannot re-enable the keyboard or
            // clear a SelfSubmit already set by WithSubmit.
            if (disableKeyboardInput)
            {
                IsKeyboardDisabled = true;
                SelfSubmit = true;
            }
            return this;
        }

        public FormField<T> WithLabel(string label)
        {
            Label = label;
            return this;
        }

        public FormField<T> WithValidate(Func<T, Result> func)
        {
            _validate = func;
            return this;
        }

        public FormField<T> DontSend()
        {
            Send = false;
            return this;
        }

        public FormField<T> WithInfo(string info)
        {
            Info = info;
            return this;
        }

        public FormField<T> WithInfo(Func<T, string> func)
        {
            _infoFunc = func;
            return this;
        }

        public FormField<T> WithClass(string htmlClass)
        {
            HtmlClass = htmlClass;
            return this;
        }

        /// <summary>
        /// TColumn only types the item source, which is stored untyped and handed to builder.Build,
        /// together with Name and the selector name, when Element is first read.
        /// </summary>
        public FormField<T> AvailableValues<TColumn>(Func<T, IEnumerable<TColumn>> itemSource, IHtmlElementBuilder builder, Func<T, string> selectorName = null) where TColumn : class
        {
            _itemSource = itemSource;
            _elementBuilder = builder;
            _selectorName = selectorName;
            return this;
        }

        public FormField<T> WithButton(string title, string value = null, string btnClass = null, string name = null)
        {
            Button = new Button(title, value, btnClass, name);
            return this;
        }

        public FormField<T> WithSubmit()
        {
            SelfSubmit = true;
            return this;
        }

        public FormField<T> WithItems()
        {
            ShowItems = true;
            return this;
        }

        public FormField<T> SetColumn(int column)
        {
            Column = column;
            return this;
        }

        /// <summary>
        /// The item source, builder and selector name are read only once, when Element is first
        /// built.
        /// </summary>
        private Func<T, string> _infoFunc;
        private Func<T, System.Collections.IEnumerable> _itemSource;
        private IHtmlElementBuilder _elementBuilder;
        private IElement _element;
        private string _info;
        private string _label;
        private string _displayFormat;
        private bool _isDisplaySet;
        private Func<T, string> _selectorName;
    }

    /// <summary>
    /// Adapts the untyped item list for the base builder: a sequence that is not an
    /// IEnumerable&lt;T&gt; reaches Build as null.
    /// </summary>
    public sealed class TableBuilder<T> : TableBuilderBase<T>
    {
        public TableBuilder(Func<T, object> valueField, params Column<T>[] columns) : base(valueField, columns) { }

        public override IElement Build(string name, System.Collections.IEnumerable availValues, string selectorName)
        {
            return Build<Table>(name, availValues as IEnumerable<T>, false, selectorName);
        }
    }
}
