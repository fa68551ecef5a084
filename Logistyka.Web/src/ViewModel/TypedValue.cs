/*
 * Holds one named value for the UI as invariant-culture text and converts it to and from its
 * declared type on each access. The type is kept by name and resolved lazily. Two optional
 * expressions, evaluated against a context object, supply a default value and decide visibility.
 * Each evaluator is built on first use from the property descriptors of that first context's type
 * and then reused for later contexts.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;
using Worm.Ui.Core;

namespace Logistyka.Web.ViewModel
{
    public class TypedValue : ITypedValue
    {
        private Type _type = null;
        private UiExpressionEvaluator _defValueEvaluator;
        private UiExpressionEvaluator _isVisibleEvaluator;
        #region Implementation of ITypedValue

        public int Id { get; set; }
        public string Name { get; set; }

        public string ValueText { get; set; }

        public int MaxLength { get; set; }

        public string TypeName { get; set; }
        public string DefValueExp { get; set; }
        public string VisibleExp { get; set; }

        public bool IsVisible { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public Type Type
        {
            // Resolved from TypeName once and cached; the setter keeps TypeName in step, so the
            // name is what JSON carries while Type itself is marked JsonIgnore.
            get => _type ?? (_type = TypeResolver.ResolveType(TypeName));
            set
            {
                _type = value;
                TypeName = TypeResolver.ResolveName(_type);
            }
        }
        private UiExpressionEvaluator GetDefaultValueEvaluator(IDbObject iDbObject)
        {
            return _defValueEvaluator ?? (_defValueEvaluator =
                       new UiExpressionEvaluator(TypeDescriptor.GetProperties(iDbObject.GetType()), DefValueExp));
        }
        private UiExpressionEvaluator GetIsVisibleEvaluator(object context)
        {
            return _isVisibleEvaluator ?? (_isVisibleEvaluator = new UiExpressionEvaluator(TypeDescriptor.GetProperties(context.GetType()), VisibleExp));
        }

        public object GetDefaultValue(IDbObject context)
        {
            // An empty or null expression means no default, and the evaluator is never built.
            if (String.IsNullOrEmpty(DefValueExp)) return null;
            return GetDefaultValueEvaluator(context).Evaluate(context);
        }

        private bool GetIsVisible(object context)
        {
            // Without a visibility expression the value counts as visible.
            if (String.IsNullOrEmpty(VisibleExp)) return true;
            return GetIsVisibleEvaluator(context).Fit(context);
        }
        #endregion

        public object Value
        {
            // Read converts the stored text to Type each time, using the invariant culture.
            get => TypeHelper.ChangeTypeOrDefault(ValueText, Type, CultureInfo.InvariantCulture);
            set
            {
                if (value == null)
                {
                    ValueText = null;
                    return;
                }

                // A string array contributes only its first element; the value is converted to
                // Type and formatted back with the invariant culture, so ValueText always holds
                // the normalised form.
                var obj = TypeHelper.ChangeTypeOrDefault(value is String[] ? ((String[])value)[0] : value, Type, CultureInfo.InvariantCulture);
                ValueText = string.Format(CultureInfo.InvariantCulture, "{0}", obj);
            }
        }


        public void SetDefaultValue(Schedule schedule)
        {
            Value = GetDefaultValue(schedule);
        }
        public void SetIsVisible(object context)
        {
            IsVisible = GetIsVisible(context);
        }
    }
}
