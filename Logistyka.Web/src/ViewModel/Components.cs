/*
 * Builds view elements for forms. SelectBuilder turns a sequence of items into an HtmlSelect,
 * taking each option's value and text from two functions given to its constructor, and HtmlSelect
 * holds the resulting name and options. FormButton captures its parent form's model when it is
 * built and reports visibility through a predicate that RenderIf may set later; its fluent setters
 * return the button for chaining.
 */
using Logistyka.Web.ViewModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.WebPages;

namespace Logistyka.Web.ViewModel
{
    public class SelectBuilder<T> : IHtmlElementBuilder
    {
        private readonly Func<T, String> _label;
        private readonly Func<T, Object> _value;

        public SelectBuilder(Func<T, Object> valueField, Func<T, String> label)
        {
            _value = valueField;
            _label = label;
        }

        /// <summary>
        /// selectorName is ignored, and the values are cast to IEnumerable&lt;T&gt; with as before
        /// reaching the typed overload.
        /// </summary>
        public IElement Build(string name, IEnumerable availValues, string selectorName)
        {
            return Build(name, availValues as IEnumerable<T>);
        }

        public IElement Build(string name, IEnumerable<T> availValues)
        {
            // Each item becomes one option whose value is the value function's result as text
            // (null when that result is null) and whose text is the label; no option starts
            // selected.
            var val = availValues.Select(v => new SelectListItem { Value = _value.Invoke(v)?.ToString(), Selected = false, Text = _label.Invoke(v) })
                .ToList();
            return new HtmlSelect
            {
                Name = name,
                Values = val
            };
        }
    }

    public class HtmlSelect : IElement
    {

        public string Name { get; set; }

        public IEnumerable<SelectListItem> Values { get; set; }

        public bool IsReadOnly { get; set; }
    }

    public class FormButton<T> : IFormButton
        where T : class
    {
        private Func<T, Boolean> _visible;
        private T Model { get; set; }

        public bool IsVisible
        {
            // Without a predicate the button is visible; the predicate sees the model captured at
            // construction, not the form's current model.
            get => _visible?.Invoke(Model) ?? true;
        }

        public string Value { get; }

        public string Content { get; }

        public string Url { get; private set; }

        public ButtonPlace Place
        {
            get;
            set;
        }

        public FormButton(string content, string value, Form<T> parent)
        {
            Model = parent.Model;
            Content = content;
            Value = value;
        }

        public IFormButton RenderIf(Func<T, Boolean> func)
        {
            _visible = func;
            return this;
        }
        public FormButton<T> SetUrl(String url)
        {
            Url = url;
            return this;
        }
    }
}
