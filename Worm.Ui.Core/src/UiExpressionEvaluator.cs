/*
 * Wraps the DevExpress ExpressionEvaluator and adds two criteria functions, GetMemberValue and
 * Format, to the process-wide CriteriaOperator registry. The registration runs from the static
 * constructor before the class is first used. GetMemberValue reads a named member through
 * TypeHelper and can optionally format the result, and both functions share the formatting helper
 * in CustomFunctionBase.
 */
using System;
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using Worm.Core;

namespace Worm.Ui.Core
{
    public class UiExpressionEvaluator
    {
        /// <summary>
        /// Runs once per process before the first use of the class, so any criteria parsed after
        /// that can call GetMemberValue and Format.
        /// </summary>
        static UiExpressionEvaluator()
        {
            RegisterCustomOperator(new GetMemberValueFunction(),
                                   new FormatFunction());
        }

        private readonly ExpressionEvaluator _evaluator;

        public UiExpressionEvaluator(PropertyDescriptorCollection properties, string criteria)
        {
            _evaluator = new ExpressionEvaluator(properties, criteria);
        }

        public object Evaluate(object theObject)
        {
            return _evaluator.Evaluate(theObject);
        }

        public bool Fit(object theObject)
        {
            return _evaluator.Fit(theObject);
        }

        /// <summary>
        /// An existing function with the same name is unregistered first, so the most recent
        /// registration replaces it instead of conflicting with it; the effect is global to the
        /// process.
        /// </summary>
        public static void RegisterCustomOperator(params ICustomFunctionOperator[] customFunctions)
        {
            foreach (var customFunction in customFunctions)
            {
                var registered = CriteriaOperator.GetCustomFunction(customFunction.Name);

                if (registered != null)
                {
                    CriteriaOperator.UnregisterCustomFunction(registered);
                }

                CriteriaOperator.RegisterCustomFunction(customFunction);
            }
        }
    }

    public sealed class GetMemberValueFunction : CustomFunctionBase
    {
        public override object Evaluate(params object[] operands)
        {
            // Accepts (instance, member) or (instance, member, format); any other operand count
            // returns null.
            bool hasFormat = operands.Length == 3;

            if (operands.Length == 2 || hasFormat)
            {
                object instance = operands[0];
                var memberName = operands[1] as string;

                var format = "";
                if (hasFormat)
                {
                    format = operands[2] as string;
                }

                // The member is read only when the instance is a reference type and the name is a
                // non-empty string; a boxed value type or a non-string name gives null.
                object value = instance != null && instance.GetType().IsClass &&
                               !string.IsNullOrEmpty(memberName)
                                   ? TypeHelper.GetMemberValue(instance, memberName)
                                   : null;

                // For example, GetMemberValue(obj, 'Total') returns the raw value, while
                // GetMemberValue(obj, 'Total', 'N2') returns a formatted string.
                if (string.IsNullOrEmpty(format))
                {
                    return value;
                }

                return Format(value, format);
            }
            return null;
        }

        public override string Name
        {
            get { return "GetMemberValue"; }
        }
    }

    public abstract class CustomFunctionBase : ICustomFunctionOperator
    {
        public abstract object Evaluate(params object[] operands);

        public abstract string Name
        {
            get;
        }

        /// <summary>
        /// Always reports object, whatever the operand types, because either function may return a
        /// raw value, a string or null.
        /// </summary>
        public Type ResultType(params Type[] operands)
        {
            return typeof(object);
        }

        protected static string Format(object value, string format)
        {
            // Returns null when the value is not IFormattable, which includes null and plain
            // strings; a null provider means the current culture is used.
            var formattable = value as IFormattable;
            if (formattable != null)
            {
                return formattable.ToString(format, null);
            }
            return null;
        }
    }

    public sealed class FormatFunction : CustomFunctionBase
    {
        #region Overrides of CustomFunctionBase
        
        public override object Evaluate(params object[] operands)
        {
            // Needs exactly two operands; if the second one is not a string, the format passed on
            // is null.
            if(operands.Length != 2)
            {
                return null;
            }

            return Format(operands[0], operands[1] as string);
        }

        public override string Name
        {
            get { return "Format"; }
        }
        #endregion
    }
}
