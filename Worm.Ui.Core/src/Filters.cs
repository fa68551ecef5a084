/*
 * The filter classes that PreFilterParser creates besides the ones in their own files: one-argument
 * comparisons, pattern filters, the date-period filter, the script (query) filter and the report
 * parameter filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Worm.Provider;
using LinqExpression = System.Linq.Expressions.Expression;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Base for filters that take exactly one argument; IsValid records whether exactly one was
    /// given, and Value is the first argument or null.
    /// </summary>
    public abstract class OneArgumentFilter : EditFilterBase
    {
        protected OneArgumentFilter(string arguments, UiFilter uiFilter) : base(arguments, uiFilter)
        {
            IsValid = HasOneArgument();
        }

        public override string Value
        {
            get { return Arguments.FirstOrDefault(); }
        }

        /// <summary>
        /// Wartość argumentu w typie pola
        /// </summary>
        public object GetValue()
        {
            // The type comes from the bound field, else from FieldType. Strings and unknown types
            // return the raw text, and other values are converted to the non-nullable type, so "5"
            // for int? gives 5.
            var type = Field?.Type ?? FieldType;
            if (type == null || type == typeof(string))
                return Value;
            return TypeHelper.ChangeTypeOrDefault(Value, Nullable.GetUnderlyingType(type) ?? type);
        }

        protected LinqExpression ConstantValue()
        {
            // The converted constant is cast back to Field.Type so it matches a nullable member,
            // for example 5 becomes (int?)5 before the comparison; Field must be set here.
            return LinqExpression.Convert(LinqExpression.Constant(GetValue()), Field.Type);
        }
    }

    [Description("Różne")]
    public class NotEqualsFilter : OneArgumentFilter
    {
        public NotEqualsFilter(string arguments, UiFilter uiFilter) : base(arguments, uiFilter)
        {
        }

        public override string OperatorName => "różne";
        /// <summary>
        /// Expression is the filter's text form, for example NotEquals(3), kept beside its SQL
        /// operator.
        /// </summary>
        public override string Expression => "NotEquals(" + Value + ")";
        public override string SqlOperator => "<>";

        protected override LinqExpression CreateFilterExpression()
        {
            return LinqExpression.NotEqual(Field, ConstantValue());
        }
    }

    [Description("Mniejsze lub równe")]
    public class LessOrEqualFilter : OneArgumentFilter
    {
        public LessOrEqualFilter(string arguments, UiFilter uiFilter) : base(arguments, uiFilter)
        {
        }

        public override string OperatorName => "mniejsze lub równe";
        public override string Expression => "LessOrEqual(" + Value + ")";
        public override string SqlOperator => "<=";

        protected override LinqExpression CreateFilterExpression()
        {
            // Inclusive bound: a value equal to the argument passes.
            return LinqExpression.LessThanOrEqual(Field, ConstantValue());
        }
    }

    [Description("Mniejsze")]
    public class LessThanFilter : OneArgumentFilter
    {
        public LessThanFilter(string arguments, UiFilter uiFilter) : base(arguments, uiFilter)
        {
        }

        public override string OperatorName => "mniejsze";
        public override string Expression => "LessThan(" + Value + ")";
        public override string SqlOperator => "<";

        protected override LinqExpression CreateFilterExpression()
        {
            // Strict bound: a value equal to the argument is excluded.
            return LinqExpression.LessThan(Field, ConstantValue());
        }
    }

    [Description("Podobne")]
    public class LikeFilter : LikeFilterBase
    {
        public LikeFilter(string arguments, UiFilter uiFilter) : base(arguments, uiFilter)
        {
        }

        public override string OperatorName => "podobne";
        public override string Expression => "Like(" + Value + ")";
        public override string SqlOperator => "LIKE";

        protected override LinqExpression CreateFilterExpression()
        {
            // The pattern match is built by LikeFilterBase and used here unchanged.
            return LikeExpression();
        }
    }

    [Description("Niepodobne")]
    public class NotLikeFilter : LikeFilterBase
    {
        public NotLikeFilter(string arguments, UiFilter uiFilter) : base(arguments, uiFilter)
        {
        }

        public override string OperatorName => "niepodobne";
        public override string Expression => "NotLike(" + Value + ")";
        public override string SqlOperator => "NOT LIKE";

        protected override LinqExpression CreateFilterExpression()
        {
            // Negates the same pattern expression that LikeFilter uses.
            return LinqExpression.Not(LikeExpression());
        }
    }

    /// <summary>
    /// Okres dat: argumenty to klucze okresu (DateQuant) albo daty od, do
    /// </summary>
    [Description("Okres")]
    public class PeriodFilter : EditFilterBase
    {
        /// <summary>
        /// Period bounds, set only when the arguments parse; invalid arguments leave the earlier
        /// values in place.
        /// </summary>
        public DateTime DateFrom;
        public DateTime DateTo;

        public PeriodFilter(string arguments, UiFilter uiFilter) : base(arguments, uiFilter)
        {
            SetFields(Arguments);
        }

        /// <summary>
        /// Replaces the arguments and parses them as a period key or as from and to dates; IsValid
        /// records whether a period came out.
        /// </summary>
        public void SetFields(IEnumerable<string> args)
        {
            Arguments = args.ToArray();
            var period = DateParser.GetDatePeriod(Arguments);
            IsValid = period != null;
            if (period == null)
                return;
            DateFrom = period.DateFrom;
            DateTo = period.DateTo;
        }

        public override string Value => Join(Arguments);
        public override string OperatorName => "w okresie";
        public override string Expression => "Period(" + Value + ")";
        /// <summary>
        /// "&gt;=" is only the opening of the range text that GetSqlExpression builds.
        /// </summary>
        public override string SqlOperator => ">=";

        public override bool AllowItemsSource => false;

        /// <summary>
        /// A valid period shows both bounds to the minute, and an invalid one falls back to the
        /// base text.
        /// </summary>
        public override string DisplayText =>
            IsValid ? DateFrom.ToString("yyyy-MM-dd HH:mm") + DatePeriod.Separator + DateTo.ToString("yyyy-MM-dd HH:mm") : base.DisplayText;

        protected override LinqExpression CreateFilterExpression()
        {
            var type = Field.Type;
            // The range is half-open: DateFrom is included and a value exactly at DateTo is
            // excluded. Both constants are converted to the field type so nullable date fields
            // compare.
            var from = LinqExpression.GreaterThanOrEqual(Field, LinqExpression.Convert(LinqExpression.Constant(DateFrom), type));
            var to = LinqExpression.LessThan(Field, LinqExpression.Convert(LinqExpression.Constant(DateTo), type));
            return LinqExpression.AndAlso(from, to);
        }

        public override string GetSqlExpression(DbProvider provider)
        {
            // The text starts with the operator, not the field, for example ">= from AND Binding <
            // to", so it forms the half-open range only after a field name placed in front of it.
            return SqlOperator + " " + provider.FormatValue(DateFrom) + " AND " + Binding + " < " + provider.FormatValue(DateTo);
        }
    }

    /// <summary>
    /// Filtr skryptowy: warunek z Binding (tekst warunku z parametrem o nazwie FieldName) i wartość z argumentów
    /// </summary>
    [Description("Zapytanie")]
    public class QueryFilter : EditFilterBase
    {
        public QueryFilter(string arguments, UiFilter uiFilter) : base(arguments, uiFilter)
        {
            // Always valid; the condition itself is the Binding script of the UiFilter.
            IsValid = true;
        }

        public override string Value => Join(Arguments);
        public override string OperatorName => "zapytanie";
        public override string Expression => "Query(" + Value + ")";
        public override string SqlOperator => "";

        public override bool IsBarFilter => true;

        public FilterValues Filter
        {
            get
            {
                // The value is typed by FieldType. A DatePeriod parses the arguments as a period,
                // and a MultiValueItem joins them with commas, so "1","2" gives "1,2". Any other
                // type converts the first argument, and no arguments give null.
                var type = FieldType;
                object value;
                if (type == typeof(DatePeriod))
                    value = DateParser.GetDatePeriod(Arguments);
                else if (type == typeof(MultiValueItem))
                    value = Arguments.Any() ? string.Join(",", Arguments) : null;
                else
                    value = Arguments.Any() ? TypeHelper.ChangeTypeOrDefault(Arguments[0], type) : null;
                // The parameter name is FieldName, or "@" plus Name when FieldName is empty.
                return new FilterValues
                {
                    Script = UiFilter.Binding,
                    Parameter = string.IsNullOrEmpty(UiFilter.FieldName) ? "@" + Name : UiFilter.FieldName,
                    Value = new TypedValue(type, value)
                };
            }
        }

        protected override LinqExpression CreateFilterExpression()
        {
            // No LINQ expression: the filter takes effect only through its script and parameter.
            return null;
        }

        public override string GetSqlExpression(DbProvider provider)
        {
            // The SQL is the Binding script as written; argument values travel separately in
            // Filter.
            return UiFilter.Binding;
        }
    }

    /// <summary>
    /// Parametr raportu: wartości przekazywane do zapytania, nie filtr paska
    /// </summary>
    [Description("Parametr")]
    public class ParameterFilter : EditFilterBase
    {
        public ParameterFilter(string arguments, UiFilter uiFilter) : base(arguments, uiFilter)
        {
            IsValid = true;
        }

        /// <summary>
        /// No arguments give a null Value, while Expression still renders Parameter().
        /// </summary>
        public override string Value => Arguments.Any() ? Join(Arguments) : null;
        public override string OperatorName => "parametr";
        public override string Expression => "Parameter(" + Join(Arguments) + ")";
        public override string SqlOperator => "";

        /// <summary>
        /// Not a bar filter: its values go to the report query rather than being shown as filters.
        /// </summary>
        public override bool IsBarFilter => false;

        public override string GetSqlExpression(DbProvider provider)
        {
            // Each argument is formatted by GetSqlValue for the provider, and the results are
            // joined with commas.
            return string.Join(",", Arguments.Select(a => GetSqlValue(provider, a)));
        }

        protected override LinqExpression CreateFilterExpression()
        {
            // No LINQ expression; the values reach the query only as SQL text.
            return null;
        }
    }
}
