/*
 * Describes a form field: name, value, type, label, prefix, visibility, hidden, read-only and
 * keyboard flags. It also carries an optional scan field, button and element, a layout column and
 * a display format. Validate returns a Worm Result for the field.
 */
using System;
using Worm;

namespace Logistyka.Web.ViewModel
{
    public interface IFormField
    {
        string Name { get; }
        object Value { get; }
        bool IsVisible { get; }
        bool IsHidden { get; }
        bool IsReadOnly { get; }
        bool IsKeyboardDisabled { get; }
        string Prefix { get; }
        IFormField ScanField { get; }
        bool Send { get; }
        Type Type { get; }
        string Info { get; }
        string Label { get; }
        string HtmlClass { get; }
        Button Button { get; }
        IElement Element { get; }
        bool SelfSubmit { get; }
        bool ShowItems { get; }
        string DisplayFormat { get; }
        int Column { get; }
        Result Validate();
    }
}
