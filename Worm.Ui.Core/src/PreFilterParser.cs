/*
 * Builds a FilterBase from a UiFilter expression written as function(arguments).
 * FilterRecognitionRegex splits the expression, the function name selects a concrete filter class,
 * and the raw argument text goes to that class along with the UiFilter. A static
 * ParameterExpression for the filtered object type is prepared first and shared by later filters
 * of the same type. Helper methods read or rewrite only the argument part of an expression.
 */
using DevExpress.XtraReports.UI;
using System;
using System.Data;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace Worm.Ui.Core
{
    public class PreFilterParser
    {
        #region Const

        /// <summary>
        /// The lazy function group takes the shortest prefix after which the rest is "(" ... ")"
        /// ending the string, e.g. in(f(x)) gives function "in" and arguments "f(x)"; Singleline
        /// lets the arguments span lines.
        /// </summary>
        public const string FunctionPattern = @"(?<function>^.*?)(\((?<arguments>.*)\)$)";

        #endregion

        #region Static fields

        /// <summary>
        /// Shared across calls and replaced only when the object type changes, so consecutive
        /// filters on one type reuse the same parameter.
        /// </summary>
        public static ParameterExpression Parameter;
        public static Regex FilterRecognitionRegex = new Regex(PreFilterParser.FunctionPattern, RegexOptions.Compiled | RegexOptions.Singleline);

        #endregion

        #region Static main method

        public static FilterBase CreateFilter(UiFilter uiFilter)
        {
            try
            {
                // A null UiFilter or an empty expression means no filter rather than an error.
                if (string.IsNullOrEmpty(uiFilter?.Expression))
                    return null;

                var m = FilterRecognitionRegex.Match(uiFilter.Expression);

                // A failed match leaves both groups empty, which falls through to the exception
                // below.
                var function = m.Groups["function"].Value;
                var arguments = m.Groups["arguments"].Value;

                // Report filters target DataTable; all others target the container's object type.
                var objType = uiFilter.IsReport ? typeof(DataTable) : uiFilter.Container.ObjectType;

                if (Parameter == null || Parameter.Type != objType)
                    Parameter = Expression.Variable(objType, "a");

                // Matching uses the lower-cased name, so "Between" and "BETWEEN" both work; the
                // symbolic aliases map to the same classes.
                switch (function.ToLower())
                {
                    case "period":
                        return new PeriodFilter(arguments, uiFilter);
                    case "equals":
                    case "=":
                        return new EqualsFilter(arguments, uiFilter);
                    case "notequals":
                    case "!=":
                        return new NotEqualsFilter(arguments, uiFilter);
                    case "like":
                        return new LikeFilter(arguments, uiFilter);
                    case "notlike":
                        return new NotLikeFilter(arguments, uiFilter);
                    case "greaterorequal":
                    case ">=":
                        return new GreaterOrEqualFilter(arguments, uiFilter);
                    case "lessorequal":
                    case "<=":
                        return new LessOrEqualFilter(arguments, uiFilter);
                    case "greaterthan":
                    case ">":
                        return new GreaterThanFilter(arguments, uiFilter);
                    case "lessthan":
                    case "<":
                        return new LessThanFilter(arguments, uiFilter);
                    case "between":
                        return new BetweenFilter(arguments, uiFilter);
                    case "query":
                        return new QueryFilter(arguments, uiFilter);
                    case "in":
                        return new InFilter(arguments, uiFilter);
                    case "notin":
                    case "not in":
                        return new NotInFilter(arguments, uiFilter);
                    case "parameter":
                        return new ParameterFilter(arguments, uiFilter);
                }

                throw new Exception("Błąd przy tworzeniu filtru " + uiFilter.Text);
            }
            catch (Exception)
            {
                // Any failure inside, including one from a filter constructor or an unknown
                // function, surfaces as a single exception naming the filter's Text.
                throw new Exception("Błąd przy tworzeniu filtru " + uiFilter.Text);
            }
        }

        #endregion

        #region Convinient methods

        public static FilterBase CreateFilter(string text, string binding, string expression)
        {
            return CreateFilter(new UiFilter(binding, text, expression, null, true));
        }

        #endregion

        #region Statics

        public static string GetExpressionArguments(UiFilter filter)
        {
            // A null expression gives an empty string while a non-matching one gives null, so
            // callers can tell the two cases apart.
            if (filter.Expression == null)
                return "";

            var match = FilterRecognitionRegex.Match(filter.Expression);
            if (!match.Success)
                return null;

            return match.Groups["arguments"].Value;
        }

        public static void SetExpressionArguments(UiFilter filter, string value)
        {
            if (filter.Expression == null)
                return;

            var match = FilterRecognitionRegex.Match(filter.Expression);
            if (!match.Success)
                return;

            var function = match.Groups["function"].Value;

            // Keeps the function name and replaces only the argument text, e.g. like(x) with value
            // y becomes like(y).
            filter.Expression = function + "(" + value + ")";
        }

        #endregion
    }
}
