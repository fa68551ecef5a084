// Stand-in for DevExpress.Data (DevExpress.Data.Filtering): the criteria language evaluator
// (ExpressionEvaluator over a PropertyDescriptorCollection) and the registry of custom
// functions (CriteriaOperator, ICustomFunctionOperator). It parses and really evaluates the
// criteria language: [Property.Path], literals ('text', numbers, #date#, True/False, Null),
// = == <> != < > <= >=, + - * / %, And/Or/Not, Is [Not] Null, In (...), Between(a, b), Like
// and function calls (the built-in ones below and the registered custom functions).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DevExpress.Data.Filtering
{
    public interface ICustomFunctionOperator
    {
        string Name { get; }
        object Evaluate(params object[] operands);
        Type ResultType(params Type[] operands);
    }

    /// <summary>
    /// CriteriaOperator here keeps only the static registry of custom functions. In DevExpress it
    /// is also the base class of the parsed criteria tree, with members such as Parse, and none of
    /// those exist in this stub.
    /// </summary>
    public abstract class CriteriaOperator
    {
        private static readonly Dictionary<string, ICustomFunctionOperator> CustomFunctions =
            new Dictionary<string, ICustomFunctionOperator>(StringComparer.OrdinalIgnoreCase);

        public static ICustomFunctionOperator GetCustomFunction(string functionName)
        {
            lock (CustomFunctions)
            {
                ICustomFunctionOperator function;
                return CustomFunctions.TryGetValue(functionName, out function) ? function : null;
            }
        }

        public static void RegisterCustomFunction(ICustomFunctionOperator customFunction)
        {
            lock (CustomFunctions)
            {
                if (CustomFunctions.ContainsKey(customFunction.Name))
                    throw new InvalidOperationException("Custom function already registered: " + customFunction.Name);
                CustomFunctions.Add(customFunction.Name, customFunction);
            }
        }

        public static bool UnregisterCustomFunction(ICustomFunctionOperator customFunction)
        {
            lock (CustomFunctions)
            {
                ICustomFunctionOperator registered;
                if (!CustomFunctions.TryGetValue(customFunction.Name, out registered) || registered != customFunction)
                    return false;
                return CustomFunctions.Remove(customFunction.Name);
            }
        }
    }

    public class CriteriaParserException : Exception
    {
        public CriteriaParserException(string message) : base(message)
        {
        }
    }
}

namespace DevExpress.Data.Filtering.Helpers
{
    public class ExpressionEvaluator
    {
        private readonly PropertyDescriptorCollection _properties;
        private readonly Func<Func<string, object>, object> _root;

        public ExpressionEvaluator(PropertyDescriptorCollection properties, string criteria)
        {
            _properties = properties;
            _root = string.IsNullOrWhiteSpace(criteria) ? (_ => null) : new CriteriaParser(criteria).Parse();
        }

        public object Evaluate(object theObject)
        {
            return _root(path => GetPathValue(theObject, path));
        }

        public bool Fit(object theObject)
        {
            var value = Evaluate(theObject);
            return value is bool && (bool) value;
        }

        private object GetPathValue(object theObject, string path)
        {
            if (path == "This") return theObject;
            object current = theObject;
            var first = true;
            foreach (var part in path.Split('.'))
            {
                if (current == null) return null;
                var descriptor = first && _properties != null
                    ? _properties.Find(part, false)
                    : TypeDescriptor.GetProperties(current).Find(part, false);
                if (descriptor == null)
                    throw new InvalidPropertyPathException(path);
                current = descriptor.GetValue(current);
                first = false;
            }
            return current;
        }
    }

    public class InvalidPropertyPathException : Exception
    {
        public InvalidPropertyPathException(string path) : base("Nie można znaleźć właściwości '" + path + "'")
        {
        }
    }

    /// <summary>Recursive-descent parser that turns criteria text into an evaluation closure.</summary>
    internal sealed class CriteriaParser
    {
        private enum Kind { Property, String, Number, Date, Ident, Symbol, End }

        private struct Token
        {
            public Kind Kind;
            public string Text;
            public object Value;
        }

        private readonly List<Token> _tokens = new List<Token>();
        private int _pos;

        public CriteriaParser(string text)
        {
            Tokenize(text);
        }

        public Func<Func<string, object>, object> Parse()
        {
            var expression = ParseOr();
            if (Current.Kind != Kind.End)
                throw new Filtering.CriteriaParserException("Nieoczekiwany element '" + Current.Text + "'");
            return expression;
        }

        private Token Current => _tokens[_pos];

        private bool IsWord(string word)
        {
            return Current.Kind == Kind.Ident && string.Equals(Current.Text, word, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsSymbol(string symbol)
        {
            return Current.Kind == Kind.Symbol && Current.Text == symbol;
        }

        private void Expect(string symbol)
        {
            if (!IsSymbol(symbol))
                throw new Filtering.CriteriaParserException("Oczekiwano '" + symbol + "' zamiast '" + Current.Text + "'");
            _pos++;
        }

        private Func<Func<string, object>, object> ParseOr()
        {
            var left = ParseAnd();
            while (IsWord("Or") || IsSymbol("||"))
            {
                _pos++;
                var l = left;
                var right = ParseAnd();
                left = r => ToBool(l(r)) || ToBool(right(r));
            }
            return left;
        }

        private Func<Func<string, object>, object> ParseAnd()
        {
            var left = ParseNot();
            while (IsWord("And") || IsSymbol("&&"))
            {
                _pos++;
                var l = left;
                var right = ParseNot();
                left = r => ToBool(l(r)) && ToBool(right(r));
            }
            return left;
        }

        private Func<Func<string, object>, object> ParseNot()
        {
            if (IsWord("Not") || IsSymbol("!"))
            {
                _pos++;
                var operand = ParseNot();
                return r => !ToBool(operand(r));
            }
            return ParseComparison();
        }

        private Func<Func<string, object>, object> ParseComparison()
        {
            var left = ParseAdditive();
            if (IsWord("Is"))
            {
                _pos++;
                var negate = false;
                if (IsWord("Not")) { _pos++; negate = true; }
                if (!IsWord("Null")) throw new Filtering.CriteriaParserException("Oczekiwano 'Null' po 'Is'");
                _pos++;
                return r => (left(r) == null) != negate;
            }
            var notIn = false;
            if (IsWord("Not") && _tokens[_pos + 1].Kind == Kind.Ident &&
                (_tokens[_pos + 1].Text.Equals("In", StringComparison.OrdinalIgnoreCase) ||
                 _tokens[_pos + 1].Text.Equals("Like", StringComparison.OrdinalIgnoreCase) ||
                 _tokens[_pos + 1].Text.Equals("Between", StringComparison.OrdinalIgnoreCase)))
            {
                _pos++;
                notIn = true;
            }
            if (IsWord("In"))
            {
                _pos++;
                var items = ParseArguments();
                return r =>
                {
                    var value = left(r);
                    return items.Any(i => AreEqual(value, i(r))) != notIn;
                };
            }
            if (IsWord("Between"))
            {
                _pos++;
                var bounds = ParseArguments();
                if (bounds.Count != 2) throw new Filtering.CriteriaParserException("Between wymaga dwóch argumentów");
                return r =>
                {
                    var value = left(r);
                    return (Compare(value, bounds[0](r)) >= 0 && Compare(value, bounds[1](r)) <= 0) != notIn;
                };
            }
            if (IsWord("Like"))
            {
                _pos++;
                var pattern = ParseAdditive();
                return r => Like(left(r), pattern(r)) != notIn;
            }
            if (Current.Kind == Kind.Symbol)
            {
                var op = Current.Text;
                switch (op)
                {
                    case "=":
                    case "==":
                    case "<>":
                    case "!=":
                    case "<":
                    case ">":
                    case "<=":
                    case ">=":
                        _pos++;
                        var right = ParseAdditive();
                        return r => CompareOperation(op, left(r), right(r));
                }
            }
            return left;
        }

        private Func<Func<string, object>, object> ParseAdditive()
        {
            var left = ParseMultiplicative();
            while (IsSymbol("+") || IsSymbol("-"))
            {
                var op = Current.Text;
                _pos++;
                var l = left;
                var right = ParseMultiplicative();
                left = r => Arithmetic(op, l(r), right(r));
            }
            return left;
        }

        private Func<Func<string, object>, object> ParseMultiplicative()
        {
            var left = ParseUnary();
            while (IsSymbol("*") || IsSymbol("/") || IsSymbol("%"))
            {
                var op = Current.Text;
                _pos++;
                var l = left;
                var right = ParseUnary();
                left = r => Arithmetic(op, l(r), right(r));
            }
            return left;
        }

        private Func<Func<string, object>, object> ParseUnary()
        {
            if (IsSymbol("-"))
            {
                _pos++;
                var operand = ParseUnary();
                return r => Arithmetic("-", 0, operand(r));
            }
            if (IsSymbol("+"))
            {
                _pos++;
                return ParseUnary();
            }
            return ParsePrimary();
        }

        private Func<Func<string, object>, object> ParsePrimary()
        {
            var token = Current;
            switch (token.Kind)
            {
                case Kind.Property:
                    _pos++;
                    return r => r(token.Text);
                case Kind.String:
                case Kind.Number:
                case Kind.Date:
                    _pos++;
                    return r => token.Value;
                case Kind.Symbol:
                    if (token.Text == "(")
                    {
                        _pos++;
                        var inner = ParseOr();
                        Expect(")");
                        return inner;
                    }
                    break;
                case Kind.Ident:
                    _pos++;
                    if (token.Text.Equals("True", StringComparison.OrdinalIgnoreCase)) return r => true;
                    if (token.Text.Equals("False", StringComparison.OrdinalIgnoreCase)) return r => false;
                    if (token.Text.Equals("Null", StringComparison.OrdinalIgnoreCase)) return r => null;
                    if (IsSymbol("("))
                    {
                        var arguments = ParseArguments();
                        return CreateFunction(token.Text, arguments);
                    }
                    return r => r(token.Text);
            }
            throw new Filtering.CriteriaParserException("Nieoczekiwany element '" + token.Text + "'");
        }

        private List<Func<Func<string, object>, object>> ParseArguments()
        {
            Expect("(");
            var arguments = new List<Func<Func<string, object>, object>>();
            if (!IsSymbol(")"))
            {
                arguments.Add(ParseOr());
                while (IsSymbol(","))
                {
                    _pos++;
                    arguments.Add(ParseOr());
                }
            }
            Expect(")");
            return arguments;
        }

        private static Func<Func<string, object>, object> CreateFunction(string name,
            List<Func<Func<string, object>, object>> arguments)
        {
            if (name.Equals("Iif", StringComparison.OrdinalIgnoreCase))
            {
                return r =>
                {
                    for (var i = 0; i + 1 < arguments.Count; i += 2)
                        if (ToBool(arguments[i](r))) return arguments[i + 1](r);
                    return arguments.Count % 2 == 1 ? arguments[arguments.Count - 1](r) : null;
                };
            }
            var custom = Filtering.CriteriaOperator.GetCustomFunction(name);
            if (custom != null)
                return r => custom.Evaluate(arguments.Select(a => a(r)).ToArray());
            Func<object[], object> builtIn;
            if (!BuiltIns.TryGetValue(name, out builtIn))
                throw new Filtering.CriteriaParserException("Nieznana funkcja '" + name + "'");
            return r => builtIn(arguments.Select(a => a(r)).ToArray());
        }

        /// <summary>
        /// Only these functions, Iif and registered custom functions are known here. DevExpress's
        /// criteria language has more functions, such as AddMonths or GetHour, and in this stub any
        /// such name fails during parsing with CriteriaParserException.
        /// </summary>
        private static readonly Dictionary<string, Func<object[], object>> BuiltIns =
            new Dictionary<string, Func<object[], object>>(StringComparer.OrdinalIgnoreCase)
            {
                {"IsNull", a => a.Length == 1 ? (object) (a[0] == null) : a[0] ?? a[1]},
                {"IsNullOrEmpty", a => a[0] == null || a[0] as string == ""},
                {"Len", a => a[0] == null ? null : (object) Convert.ToString(a[0], CultureInfo.InvariantCulture).Length},
                {"Trim", a => a[0]?.ToString().Trim()},
                {"Upper", a => a[0]?.ToString().ToUpper()},
                {"Lower", a => a[0]?.ToString().ToLower()},
                {"ToStr", a => a[0] == null ? null : Convert.ToString(a[0], CultureInfo.InvariantCulture)},
                {"Concat", a => string.Concat(a.Select(v => v == null ? "" : Convert.ToString(v, CultureInfo.InvariantCulture)))},
                {"Contains", a => a[0] != null && a[1] != null && a[0].ToString().Contains(a[1].ToString())},
                {"StartsWith", a => a[0] != null && a[1] != null && a[0].ToString().StartsWith(a[1].ToString(), StringComparison.Ordinal)},
                {"EndsWith", a => a[0] != null && a[1] != null && a[0].ToString().EndsWith(a[1].ToString(), StringComparison.Ordinal)},
                {"Substring", a => a[0] == null ? null : a.Length > 2
                    ? a[0].ToString().Substring(Convert.ToInt32(a[1]), Convert.ToInt32(a[2]))
                    : a[0].ToString().Substring(Convert.ToInt32(a[1]))},
                {"Now", a => DateTime.Now},
                {"Today", a => DateTime.Today},
                {"LocalDateTimeToday", a => DateTime.Today},
                {"GetDate", a => a[0] == null ? null : (object) Convert.ToDateTime(a[0]).Date},
                {"GetYear", a => a[0] == null ? null : (object) Convert.ToDateTime(a[0]).Year},
                {"GetMonth", a => a[0] == null ? null : (object) Convert.ToDateTime(a[0]).Month},
                {"GetDay", a => a[0] == null ? null : (object) Convert.ToDateTime(a[0]).Day},
                {"AddDays", a => a[0] == null ? null : (object) Convert.ToDateTime(a[0]).AddDays(Convert.ToDouble(a[1]))},
                {"Abs", a => a[0] == null ? null : (object) Math.Abs(Convert.ToDecimal(a[0]))},
                {"Round", a => a[0] == null ? null : (object) Math.Round(Convert.ToDecimal(a[0]), a.Length > 1 ? Convert.ToInt32(a[1]) : 0)},
            };

        internal static bool ToBool(object value)
        {
            if (value == null) return false;
            if (value is bool) return (bool) value;
            throw new InvalidCastException("Wartość '" + value + "' nie jest logiczna");
        }

        private static bool IsNumeric(object value)
        {
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return !(value is Enum);
            }
            return false;
        }

        /// <summary>Brings both values to one comparable type (numbers, enums, dates, strings).</summary>
        private static void Unify(ref object left, ref object right)
        {
            if (left is Enum && right is string) right = Enum.Parse(left.GetType(), (string) right, true);
            else if (right is Enum && left is string) left = Enum.Parse(right.GetType(), (string) left, true);
            if (left is Enum && right != null && IsNumeric(right)) left = Convert.ToDecimal(left);
            if (right is Enum && left != null && IsNumeric(left)) right = Convert.ToDecimal(right);
            if (left != null && right != null && IsNumeric(left) && IsNumeric(right))
            {
                if (left is double || left is float || right is double || right is float)
                {
                    left = Convert.ToDouble(left);
                    right = Convert.ToDouble(right);
                }
                else
                {
                    left = Convert.ToDecimal(left);
                    right = Convert.ToDecimal(right);
                }
            }
            else if (left is DateTime && right is string)
                right = DateTime.Parse((string) right, CultureInfo.InvariantCulture);
            else if (right is DateTime && left is string)
                left = DateTime.Parse((string) left, CultureInfo.InvariantCulture);
            else if (left is char && right is string) left = left.ToString();
            else if (right is char && left is string) right = right.ToString();
        }

        private static bool AreEqual(object left, object right)
        {
            if (left == null || right == null) return left == null && right == null;
            Unify(ref left, ref right);
            return Equals(left, right);
        }

        private static int Compare(object left, object right)
        {
            Unify(ref left, ref right);
            var comparable = left as IComparable;
            if (comparable == null)
                throw new InvalidOperationException("Nie można porównać '" + left + "' z '" + right + "'");
            if (left is string && right is string)
                return string.Compare((string) left, (string) right, StringComparison.CurrentCulture);
            return comparable.CompareTo(right);
        }

        private static object CompareOperation(string op, object left, object right)
        {
            switch (op)
            {
                case "=":
                case "==":
                    return AreEqual(left, right);
                case "<>":
                case "!=":
                    return !AreEqual(left, right);
            }
            if (left == null || right == null) return false;
            var comparison = Compare(left, right);
            switch (op)
            {
                case "<": return comparison < 0;
                case ">": return comparison > 0;
                case "<=": return comparison <= 0;
                default: return comparison >= 0;
            }
        }

        private static object Arithmetic(string op, object left, object right)
        {
            if (left == null || right == null) return null;
            if (op == "+" && (left is string || right is string))
                return Convert.ToString(left, CultureInfo.InvariantCulture) + Convert.ToString(right, CultureInfo.InvariantCulture);
            if (left is DateTime && right is TimeSpan)
                return op == "+" ? (DateTime) left + (TimeSpan) right : (DateTime) left - (TimeSpan) right;
            if (left is DateTime && right is DateTime && op == "-")
                return (DateTime) left - (DateTime) right;
            Unify(ref left, ref right);
            if (left is double)
            {
                double l = (double) left, r = (double) right;
                switch (op)
                {
                    case "+": return l + r;
                    case "-": return l - r;
                    case "*": return l * r;
                    case "/": return l / r;
                    default: return l % r;
                }
            }
            decimal dl = Convert.ToDecimal(left), dr = Convert.ToDecimal(right);
            switch (op)
            {
                case "+": return dl + dr;
                case "-": return dl - dr;
                case "*": return dl * dr;
                case "/": return dl / dr;
                default: return dl % dr;
            }
        }

        private static bool Like(object value, object pattern)
        {
            if (value == null || pattern == null) return false;
            var regex = "^" + Regex.Escape(pattern.ToString()).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(value.ToString(), regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private void Tokenize(string text)
        {
            var i = 0;
            while (i < text.Length)
            {
                var c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                // A bracket is read only as a plain property path that ends at the first ']'.
                // DevExpress also accepts collection syntax such as [Lines][[Qty] > 0].Count(),
                // and this stub does not handle it.
                if (c == '[')
                {
                    var end = text.IndexOf(']', i);
                    if (end < 0) throw new Filtering.CriteriaParserException("Brak ']' w wyrażeniu");
                    var path = text.Substring(i + 1, end - i - 1).Trim();
                    _tokens.Add(new Token {Kind = Kind.Property, Text = path});
                    i = end + 1;
                    continue;
                }
                if (c == '\'')
                {
                    var builder = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= text.Length) throw new Filtering.CriteriaParserException("Niezamknięty tekst w wyrażeniu");
                        if (text[i] == '\'')
                        {
                            if (i + 1 < text.Length && text[i + 1] == '\'')
                            {
                                builder.Append('\'');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        builder.Append(text[i++]);
                    }
                    var s = builder.ToString();
                    _tokens.Add(new Token {Kind = Kind.String, Text = s, Value = s});
                    continue;
                }
                if (c == '#')
                {
                    var end = text.IndexOf('#', i + 1);
                    if (end < 0) throw new Filtering.CriteriaParserException("Brak '#' w wyrażeniu");
                    var d = text.Substring(i + 1, end - i - 1);
                    _tokens.Add(new Token
                    {
                        Kind = Kind.Date, Text = d,
                        Value = DateTime.Parse(d, CultureInfo.InvariantCulture)
                    });
                    i = end + 1;
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    var start = i;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.')) i++;
                    var number = text.Substring(start, i - start);
                    object value;
                    var suffix = i < text.Length ? char.ToLowerInvariant(text[i]) : '\0';
                    if (suffix == 'm') { value = decimal.Parse(number, CultureInfo.InvariantCulture); i++; }
                    else if (suffix == 'f') { value = float.Parse(number, CultureInfo.InvariantCulture); i++; }
                    else if (suffix == 'l') { value = long.Parse(number, CultureInfo.InvariantCulture); i++; }
                    else if (number.Contains(".")) value = double.Parse(number, CultureInfo.InvariantCulture);
                    else
                    {
                        int intValue;
                        value = int.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out intValue)
                            ? (object) intValue
                            : long.Parse(number, CultureInfo.InvariantCulture);
                    }
                    _tokens.Add(new Token {Kind = Kind.Number, Text = number, Value = value});
                    continue;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    var start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.')) i++;
                    _tokens.Add(new Token {Kind = Kind.Ident, Text = text.Substring(start, i - start)});
                    continue;
                }
                var two = i + 1 < text.Length ? text.Substring(i, 2) : null;
                if (two == "<>" || two == "<=" || two == ">=" || two == "==" || two == "!=" || two == "&&" || two == "||")
                {
                    _tokens.Add(new Token {Kind = Kind.Symbol, Text = two});
                    i += 2;
                    continue;
                }
                if ("=<>()+-*/%,!".IndexOf(c) >= 0)
                {
                    _tokens.Add(new Token {Kind = Kind.Symbol, Text = c.ToString()});
                    i++;
                    continue;
                }
                throw new Filtering.CriteriaParserException("Nieoczekiwany znak '" + c + "' w wyrażeniu");
            }
            _tokens.Add(new Token {Kind = Kind.End, Text = "<koniec>"});
        }
    }
}

namespace DevExpress.Data
{
    public enum UnboundColumnType
    {
        Bound,
        Integer,
        Decimal,
        DateTime,
        String,
        Boolean,
        Object
    }
}
