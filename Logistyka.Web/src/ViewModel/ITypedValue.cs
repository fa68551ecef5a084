/*
 * Item carrying a value with its Type and type name, text form, maximum length and visibility.
 */
using System;

namespace Logistyka.Web.ViewModel
{
    public interface ITypedValue : IItem
    {
        Type Type { get; set; }
        string TypeName { get; set; }
        object Value { get; }
        string ValueText { get; set; }
        int MaxLength { get; set; }
        bool IsVisible { get; set; }
    }
}
