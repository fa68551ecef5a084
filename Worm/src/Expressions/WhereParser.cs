/*
 * Turns SQL-like filter text such as Age > 18 AND Name LIKE 'A%' into an Expression<Func<T, bool>>
 * over a DbObject type. A Lexer splits the text into tokens, and ParseTokens combines them by
 * operator precedence. GetExpression turns each operand token into a constant, a member access on
 * the shared lambda parameter, or a member lookup by path. Constants take the type of their
 * operator's left operand, so comparisons are well typed. Parameter tokens are resolved against
 * the selector given to Parse(DbObjectSelector), which must run before text with parameters is
 * parsed; the resulting tree is the kind WhereExpressor turns back into SQL.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Data;
using System.Linq.Expressions;
using System.Collections.Generic;
using Worm.Provider;

namespace Worm.Expressions
{
    public abstract class WhereParser
    {
        /// <summary>
        /// Builds WhereParser&lt;type&gt; by reflection for callers that know the type only at
        /// runtime; a type that is not a DbObject throws ArgumentException before any instance is
        /// made.
        /// </summary>
        public static WhereParser Create(Type type)
        {
            if (!typeof(DbObject).IsAssignableFrom(type))
                throw new ArgumentException("Type must be a DbObject");

            return (WhereParser)Activator.CreateInstance(typeof(WhereParser<>).MakeGenericType(type));
        }
    }

    internal sealed class WhereParser<T> : WhereParser, IParser where T : DbObject<T>, new()
    {
        /// <summary>
        /// The single lambda parameter, named a, that every member expression refers to; the final
        /// lambda must reuse this instance, or the body would reference an unbound parameter.
        /// </summary>
        readonly ParameterExpression _dbObjectParam;
        /// <summary>
        /// Set only by Parse(DbObjectSelector), and needed to look up parameter tokens.
        /// </summary>
        DbObjectSelector<T> _selector;

        #region Constructors
        public WhereParser()
        {
            Adapter = Factory.GetTableAdapter<T>();
            this._dbObjectParam = Expression.Parameter(typeof(T), "a");
        }
        #endregion

        #region Properties
        public TableAdapter Adapter { get; }
        #endregion

        #region Private Methods

        private Expression CreateExpression(string expressionText)
        {
            // Null or empty text yields null, so Parse returns null rather than an always-true
            // lambda.
            if (string.IsNullOrEmpty(expressionText))
                return null;

            var lexer = new Lexer(expressionText);

            return ParseTokens(lexer.Tokens, null);
        }
        #endregion
        #region IParser Members
        LambdaExpression IParser.Parse(string expressionText)
        {
            Expression expr = CreateExpression(expressionText);

            if (expr == null)
                return null;

            // Builds the same Func<T, bool> lambda as the generic Parse, typed as LambdaExpression
            // for callers of the non-generic interface.
            return Expression.Lambda(typeof(Func<,>).MakeGenericType(typeof(T), typeof(bool)),
                expr, _dbObjectParam);
        }
        #endregion

        public Expression<Func<T, bool>> Parse(string expressionText)
        {
            Expression expr = CreateExpression(expressionText);

            if (expr == null)
                return null;

            return Expression.Lambda<Func<T, bool>>(expr, _dbObjectParam);
        }

        public Expression<Func<T, bool>> Parse(DbObjectSelector<T> selector)
        {
            _selector = selector;
            _selector.Parameters.AccessCounter = 0;
            return Parse(selector.PrefilteredWhereText);
        }

        Expression ParseTokens(IEnumerable<string> tokens, Type exprType)
        {
            // An empty token stream yields null.
            var ht = new HeadAndTail(tokens);

            if (ht.Head == null) 
                return null;

            return ParseTokens(ref ht, exprType, 0);
        }

        // Operators bind as in SQL (OR, AND, comparisons, + -, * /), those of one level from left to right
        Expression ParseTokens(ref HeadAndTail ht, Type exprType, int minPrecedence)
        {
            // The first operand is read, then each following operator at or above minPrecedence
            // takes a right side parsed with a higher minimum, e.g. A = 1 OR B = 2 AND C = 3 gives
            // (A = 1) OR ((B = 2) AND (C = 3)).
            Expression leftExpr = GetExpression(ref ht, exprType);

            while (ht.Head != null && Precedence(ht.Head) >= minPrecedence)
            {
                string token = ht.Head.ToUpperInvariant();

                // check for 2-word operator
                if (token == "IS" && string.Equals("NOT", ht.PeekNext(), StringComparison.OrdinalIgnoreCase))
                {
                    token = "IS NOT";       // probably "IS NULL" or "IS NOT NULL"
                    ht = ht.Decapitate();   // forget the "NOT" 
                }
                ht = ht.Decapitate();

                // Passing precedence + 1 makes operators of one level left-associative, e.g. 10 -
                // 3 - 2 is (10 - 3) - 2; passing leftExpr.Type gives a right-hand constant the
                // left operand's type, e.g. a decimal column compared with 5 gets a decimal 5.
                Expression rightExpr = ParseTokens(ref ht, leftExpr.Type, Precedence(token) + 1);
                leftExpr = Operate(token, leftExpr, rightExpr);
            }
            return leftExpr;
        }

        static int Precedence(string token)
        {
            switch (token.ToUpperInvariant())
            {
                case "OR":
                    return 1;
                case "AND":
                    return 2;
                case "+":
                case "-":
                    return 4;
                case "*":
                case "/":
                    return 5;
                default:
                    // Any other token, including =, <>, IS, IN and LIKE, ranks as a comparison.
                    return 3;
            }
        }

        static Expression Operate(string token, Expression leftExpr, Expression rightExpr)
        {
            switch (token)
            {
                // handle these operators
                case "=":
                case "IS":
                    return Expression.Equal(leftExpr, rightExpr);
                case "<>":
                case "!=":
                case "IS NOT":
                    return Expression.NotEqual(leftExpr, rightExpr);
                case "<":
                    return Expression.LessThan(leftExpr, rightExpr);
                case "<=":
                    return Expression.LessThanOrEqual(leftExpr, rightExpr);
                case ">":
                    return Expression.GreaterThan(leftExpr, rightExpr);
                case ">=":
                    return Expression.GreaterThanOrEqual(leftExpr, rightExpr);
                case "+":
                    return Expression.Add(leftExpr, rightExpr);
                case "-":
                    return Expression.Subtract(leftExpr, rightExpr);
                case "*":
                    return Expression.Multiply(leftExpr, rightExpr);
                case "/":
                    return Expression.Divide(leftExpr, rightExpr);
                case "AND":
                    return Expression.AndAlso(leftExpr, rightExpr);
                case "OR":
                    return Expression.OrElse(leftExpr, rightExpr);
                case "IN":
                    return Expression_In(leftExpr, rightExpr); 
                case "LIKE":
                    return Expression_Like(leftExpr, rightExpr); 
                default:
                    throw new Exception(string.Format("Operator '{0}' not supported", token));
            }
        }

        static Expression Expression_In(Expression leftExpr, Expression rightExpr)
        {
            // A value list such as (1, 2, 3) arrives as a NewArrayExpression and is expanded to Id
            // = 1 OR Id = 2 OR Id = 3, starting from the first element.
            var listExpr = rightExpr as NewArrayExpression;
            if (listExpr != null)
                rightExpr = listExpr.Expressions.First();

            var equalExpr = Expression.Equal(leftExpr, rightExpr);

            if (listExpr != null)
            {
                // Elements after the first must be ConstantExpressions for the Cast to succeed.
                return listExpr.Expressions.Cast<ConstantExpression>().Skip(1)
                               .Select(constantExpr => Expression.Equal(leftExpr, constantExpr))
                               .Aggregate(equalExpr, Expression.OrElse);
            }

            // A single parenthesised value such as (5) is not an array, so IN becomes a plain
            // equality.
            return equalExpr;
        }

        static Expression Expression_Like(Expression leftExpr, Expression rightExpr)
        {
            // LIKE becomes a call to the public static StringExtension.Like, which WhereExpressor
            // recognises by name and writes back as SQL LIKE.
            return Expression.Call(typeof(StringExtension).GetMethod("Like", BindingFlags.Static | BindingFlags.Public), leftExpr, rightExpr);
        }

        Expression GetExpression(ref HeadAndTail ht, Type type)
        {
            string token = ht.Head;
            // An opening parenthesis starts a group that also consumes its closing parenthesis;
            // any other token is a single operand.
            if (token == "(") return GetGroupedExpression(ref ht, type);
            ht = ht.Decapitate();
            return GetExpression(token, type);
        }

        Expression GetGroupedExpression(ref HeadAndTail ht, Type type)
        {
            var list = ht.Tail.ToArray();
            int groupCount = 1;
            // groupCount starts at 1 for the opening parenthesis already seen; TakeWhile stops at
            // the matching ), which it excludes, so skipping Length + 1 drops it too. ToArray runs
            // the stateful predicate exactly once.
            var groupTokens = list.TakeWhile(token => {
                if (token == "(") ++groupCount;
                else if (token == ")") --groupCount;
                return groupCount > 0;
            });
            var groupTokenArray = groupTokens.ToArray();
            ht = new HeadAndTail(list.Skip(groupTokenArray.Length + 1));
            // A comma as second token marks a value list; otherwise the group is parsed as a
            // nested expression with the same context type.
            if (groupTokenArray.Length > 1 && groupTokenArray[1] == ",")
            {
                return GetValueList(groupTokenArray, type);
            }
            return ParseTokens(groupTokenArray, type);
        }

        Expression GetExpression(string token, Type type)
        {
            object value;
            var exprType = GetTokenTypeAndValue(token, out value);
            switch (exprType)
            {
                case ExprType.Parameter:
                    // A parameter's value is converted to the context type taken from the left
                    // operand.
                    return Expression.Constant(value.ChangeType(type), type);
                case ExprType.Member:
                    return GetMemberExpression((MemberInfo)value);
                case ExprType.String:
                    // Literals use the context type when there is one, otherwise their natural
                    // type, e.g. 42 on the left of a comparison is an int.
                    return GetConstantExpression(value, type == null ? typeof(string) : type);
                case ExprType.Integer:
                    return GetConstantExpression(value, type == null ? typeof(int) : type);
                case ExprType.Float:
                    return GetConstantExpression(value, type == null ? typeof(double) : type);
                case ExprType.Null:
                    return GetConstantExpression(value, type == null ? typeof(object) : type);
                case ExprType.Boolean:
                    return GetConstantExpression(value, type == null ? typeof(bool) : type);
                case ExprType.DateTime:
                    return GetConstantExpression(value, type == null ? typeof(DateTime) : type);
                case ExprType.Unknown:
                    // Text that matched no column is treated as a member path on T.
                    return GetDynamicMemberExpression((string)value);
                default:
                    throw new Exception("Expression not supported: '" + token + "'");
            }
        }

        Expression GetDynamicMemberExpression(string memberPath)
        {
            MemberInfo member = TypeHelper.GetMemberByPath(typeof(T), memberPath);
            var memberType = TypeHelper.GetMemberType(member);

            // The path is read at runtime through TypeHelper.GetMemberValue(a, path) and cast to
            // the member's type, instead of by direct property access.
            return Expression.Convert(
                Expression.Call(typeof(TypeHelper).GetMethod("GetMemberValue", new[] {typeof(object), typeof(string)}), _dbObjectParam, Expression.Constant(memberPath)), memberType);
        }

        MemberExpression GetMemberExpression(MemberInfo value)
        {
            // Members resolved from column definitions are read directly from the lambda
            // parameter.
            if (value is PropertyInfo)
                return Expression.Property(_dbObjectParam, (PropertyInfo)value);

            return Expression.Field(_dbObjectParam, (FieldInfo)value);
        }

        static ConstantExpression GetConstantExpression(object value, Type type)
        {
            return Expression.Constant(value.ChangeType(type), type);
        }

        Expression GetValueList(IEnumerable<string> values, Type type)
        {
            // Even positions hold values and odd positions the commas, e.g. 1 , 2 , 3 gives 1, 2
            // and 3; each value is converted to the context type, which is also the array's
            // element type.
            IEnumerable<Expression> evenValues = values.Where((t, i) => i % 2 == 0).Select(v => GetExpression(v, type));
            return Expression.NewArrayInit(type, evenValues);
        }

        enum ExprType
        {
            Unknown,            // Column or Property: like CatId
            Parameter,          // Parameter Name : like @CatId or ?CatId
            Member,             // Property, Field
            String,
            Integer,
            Float,
            Boolean,
            Null,
            DateTime
        }

        ExprType GetTokenTypeAndValue(string expressionText, out object value) {

            // Keywords match case-insensitively; DBNOW is Factory.DbNow and DBNOWDATE is its date
            // part.
            switch (expressionText.ToUpperInvariant())
            {
                case "NULL":
                    value = null;
                    return ExprType.Null;
                case "TRUE":
                    value = true;
                    return ExprType.Boolean;
                case "FALSE":
                    value = false;
                    return ExprType.Boolean;
                case "DBNOW":
                    value = Factory.DbNow;
                    return ExprType.DateTime;
                case "DBNOWDATE":
                    value = Factory.DbNow.Date;
                    return ExprType.DateTime;
            }

            var firstChar = expressionText.FirstOrDefault();

            // A token that starts with the provider's parameter prefix takes its value from the
            // selector's parameter of that name.
            if (firstChar == Adapter.Provider.ParameterPrefix)
            {
                var typedParam = _selector.GetParameter(expressionText);
                value = typedParam.Value;
                return ExprType.Parameter;
            }

            // Numbers are tried as int first, then as invariant-culture double, e.g. 42 is Integer
            // while 4.5 and 1e3 are Float; text that parses as neither continues to the column
            // lookup.
            if (char.IsNumber(firstChar) || firstChar == '.')
            {
                int intVal;
                if (int.TryParse(expressionText, out intVal))
                {
                    value = intVal;
                    return ExprType.Integer;
                }
                double doubleVal;
                if (double.TryParse(expressionText, System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out doubleVal))
                {
                    value = doubleVal;
                    return ExprType.Float;
                }
            }
            else if (firstChar == '\'' && expressionText.Length >= 2)
            {
                // Only the first and last characters are removed, so 'abc' gives abc.
                value = expressionText.Substring(1, expressionText.Length - 2);
                return ExprType.String;
            }

            var colName = Adapter.Provider.StripObjectName(expressionText);

            // Only the part after the last dot is used, so a qualified name such as t.CatId
            // matches CatId.
            var posOfDot = colName.LastIndexOf('.');
            if (posOfDot >= 0)
                colName = colName.Substring(posOfDot + 1);

            // Database column names are tried before CLR member names.
            var fieldDef = Adapter.GetFieldDefByDbName(colName) ?? Adapter.GetFieldDefByClrName(colName);
            if (fieldDef != null)
            {
                value = fieldDef.MemberInfo;
                return ExprType.Member;
            }

            // The original, unstripped text is kept for GetDynamicMemberExpression.
            value = expressionText;
            return ExprType.Unknown;
        }
    }
}
