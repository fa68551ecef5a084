/*
 * Translates a LINQ predicate over a DbObject type into SQL WHERE text and appends it to the
 * selector's WhereBuilder. VisitNode sends each expression node to a visitor. Each visitor returns
 * a SQL fragment as a string typed as IEnumerable<char>, and visitors recurse into child nodes
 * through VisitNode. Constants, captured values and results computed in .NET are registered
 * through AddParameter, which returns a raw parameter key. Binary and method visitors later find
 * that key in _selector.Parameters and turn it into provider syntax with ParameterName. Two flags,
 * _not and _equality, carry context from a parent node down to member and method visitors and are
 * cleared once the child is visited. Navigation through a related object adds a LEFT join to the
 * selector's Joins map.
 */
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using Worm.Core;
using Worm.Provider;

namespace Worm.Expressions
{
    internal sealed class WhereExpressor<T> where T : DbObject<T>, new()
    {
        readonly DbObjectSelector<T> _selector;
        readonly Expression<Func<T, bool>> _predicate;
        /// <summary>
        /// Set by VisitNot while its member or method operand is visited, so a bool column is
        /// compared with false and LIKE/IN become NOT LIKE/NOT IN.
        /// </summary>
        bool _not;
        /// <summary>
        /// Set while the operands of = or &lt;&gt; are visited, so a bool column inside them is
        /// emitted bare instead of being expanded into its own (column=value) test.
        /// </summary>
        bool _equality;

        public WhereExpressor([NotNull] DbObjectSelector<T> selector, Expression<Func<T, bool>> predicate)
        {
            _selector = selector;
            _predicate = predicate;
        }

        internal void Evaluate()
        {
            // A null predicate appends an empty string, leaving the WHERE text unchanged; every
            // fragment is a string at runtime, so ToString yields the SQL text.
            var sql = (_predicate == null) ? "" : VisitNode(_predicate.Body).ToString();
            _selector.WhereBuilder.Append(sql);
        }

        /// <summary>
        /// Any node type not listed raises ArgumentOutOfRangeException, so supporting another LINQ
        /// operator needs both a case here and a visitor.
        /// </summary>
        IEnumerable<char> VisitNode([NotNull] Expression node)
        {
            switch (node.NodeType)
            {
                case ExpressionType.Constant:
                    return VisitConstant(node as ConstantExpression);
                case ExpressionType.Parameter:
                    return VisitParameter(node as ParameterExpression);
                case ExpressionType.Convert:
                case ExpressionType.TypeAs:
                    return VisitConvert(node as UnaryExpression);
                case ExpressionType.MemberAccess:
                    return VisitMember(node as MemberExpression);
                case ExpressionType.Call:
                    return VisitCall(node as MethodCallExpression);
                case ExpressionType.Conditional:
                    return VisitConditional(node as ConditionalExpression);
                case ExpressionType.Equal:
                    return VisitEqual(node as BinaryExpression);
                case ExpressionType.NotEqual:
                    return VisitNotEqual(node as BinaryExpression);
                case ExpressionType.GreaterThan:
                    return VisitGreaterThan(node as BinaryExpression);
                case ExpressionType.GreaterThanOrEqual:
                    return VisitGreaterThanOrEqual(node as BinaryExpression);
                case ExpressionType.LessThan:
                    return VisitLessThan(node as BinaryExpression);
                case ExpressionType.LessThanOrEqual:
                    return VisitLessThanOrEqual(node as BinaryExpression);
                case ExpressionType.AndAlso:
                    return VisitAndAlso(node as BinaryExpression);
                case ExpressionType.OrElse:
                    return VisitOrElse(node as BinaryExpression);
                case ExpressionType.Add:
                    return VisitAdd(node as BinaryExpression);
                case ExpressionType.Subtract:
                    return VisitSubtract(node as BinaryExpression);
                case ExpressionType.Divide:
                    return VisitDivide(node as BinaryExpression);
                case ExpressionType.Multiply:
                    return VisitMultiply(node as BinaryExpression);
                case ExpressionType.Modulo:
                    return VisitModulo(node as BinaryExpression);
                case ExpressionType.And:
                    return VisitAnd(node as BinaryExpression);
                case ExpressionType.Or:
                    return VisitOr(node as BinaryExpression);
                case ExpressionType.Not:
                    return VisitNot(node as UnaryExpression);
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Node type '{0}' not implemented.", node.NodeType));   
            }
        }

        IEnumerable<char> VisitNot([NotNull] UnaryExpression expr)
        {
            // Other operands, such as a comparison or an AND group, are wrapped as (NOT ...);
            // member and call operands are negated in place through _not, e.g. !a.Active becomes a
            // comparison of the column with a parameter holding false.
            if (expr.Operand.NodeType != ExpressionType.MemberAccess && expr.Operand.NodeType != ExpressionType.Call)
                return string.Format("(NOT {0})", VisitNode(expr.Operand));

            // The flag is cleared right after the operand is visited, so later sibling nodes are
            // not negated.
            _not = true;
            var arg = VisitNode(expr.Operand);
            _not = false;
            return arg;
        }

        IEnumerable<char> VisitCall([NotNull] MethodCallExpression expr)
        {
            // Recognised method names become SQL operators; any other call is evaluated in .NET.
            var parseResult = ParseSqlMethod(expr);

            if (parseResult != null)
                return parseResult;

            // The whole call is compiled without parameters and run on the client, and its result
            // is sent as one parameter, e.g. DateTime.Today.AddDays(-1); a call that reads the
            // lambda parameter cannot be compiled this way.
            Delegate lambda = Expression.Lambda(expr).Compile();
            Type resultType = expr.Type;
            object result = lambda.DynamicInvoke();
            string paramName = _selector.AddParameter(result, resultType);
            return _selector.Adapter.Provider.ParameterName(paramName);
        }

        IEnumerable<char> ParseSqlMethod([NotNull] MethodCallExpression expr)
        {
            // Methods are matched by name alone, whatever their declaring type; only Contains
            // checks the declaring type.
            string not = (_not) ? "NOT " : "";

            switch (expr.Method.Name)
            {
                case "Like":
                    return SqlMethodFormat(expr, "({0} " + not + "LIKE {1})", "{0}");

                case "Contains":
                    // string.Contains maps to LIKE with the value wrapped in %...%; any other
                    // Contains, such as List.Contains or Enumerable.Contains, maps to IN.
                    if (expr.Method.DeclaringType == typeof (string))
                        return SqlMethodFormat(expr, "({0} " + not + "LIKE {1})", "%{0}%");

                    return SqlListMethodFormat(expr, "({0} " + not + "IN ({1}))");

                case "StartsWith":

                    return SqlMethodFormat(expr, "({0} " + not + "LIKE {1})", "{0}%");

                case "EndsWith":

                    return SqlMethodFormat(expr, "({0} " + not + "LIKE {1})", "%{0}");

                case "Replace":
                    // The {0} value formats leave both Replace arguments unchanged.
                    return SqlMethodFormat(expr, "Replace({0},{1},{2})", "{0}", "{0}");
            }

            return null;
        }

        IEnumerable<char> SqlListMethodFormat([NotNull] MethodCallExpression expr, string commandFormat)
        {
            // An instance call list.Contains(x) has the list as Object and the item as
            // Arguments[0]; the static Enumerable.Contains(list, x) has the list first and the
            // item second.
            var left = (string)VisitNode(expr.Object == null ? expr.Arguments[1] : expr.Arguments[0]);
            // The list is a constant, whose visitor returns one raw parameter key per element
            // joined by commas.
            string sIn = (string)VisitNode(expr.Object ?? expr.Arguments[0]);
            // An empty list cannot form IN (), so a constant predicate is emitted instead: (0=1)
            // matches nothing, and under NOT (0=0) matches every row.
            if (sIn.Length == 0)
                return _not ? "(0=0)" : "(0=1)";

            // Each raw key is converted to provider parameter syntax before it goes into the IN
            // list.
            sIn = string.Join(",", sIn.Split(',')
                .Select(arg => _selector.Adapter.Provider.ParameterName(arg)));
            return string.Format(commandFormat, left, sIn);
        }

        IEnumerable<char> SqlMethodFormat([NotNull] MethodCallExpression expr, string commandFormat, [NotNull] params string[] valuesFormat)
        {
            System.Diagnostics.Debug.Assert(valuesFormat != null, "valuesFormat != null");

            // For an instance call such as a.Name.StartsWith(s) the receiver is Object; for a
            // static or extension call such as Like(a.Name, s) it is the first argument, and adder
            // shifts the value arguments by one.
            Expression ctx = expr.Object;
            int adder = 0;

            if (ctx == null)
            {
                ctx = expr.Arguments[0];
                adder = 1;
            }

            var result = new System.Text.StringBuilder(commandFormat);
            string leftResult = (string)VisitNode(ctx);

            // The receiver, usually a column name, fills {0}; value placeholders are numbered from
            // {1}.
            result.Replace("{0}", leftResult);

            int i = 0;
            var provider = _selector.Adapter.Provider;

            foreach (string vf in valuesFormat)
            {
                // Each value argument must visit to a raw key present in _selector.Parameters,
                // because its stored value is read and rewritten.
                string arg = (string)VisitNode(expr.Arguments[i + adder]);

                // The stored value is reformatted with the pattern, e.g. StartsWith("ab") stores
                // ab% and EndsWith("ab") stores %ab.
                _selector.Parameters[arg].Value = string.Format(vf, _selector.Parameters[arg].Value);
                result.Replace("{" + (i + 1) + "}", provider.ParameterName(arg));

                i++;
            }

            return result.ToString();
        }

        IEnumerable<char> VisitEqual(BinaryExpression expr)
        {
            _equality = true;
            // The null infix lets a comparison with null become IS NULL instead of = with a null
            // parameter, which SQL never treats as true.
            var result = VisitBinary(expr, "=", " IS ");
            _equality = false;
            return result;
        }

        IEnumerable<char> VisitNotEqual(BinaryExpression expr)
        {
            _equality = true;
            // Likewise, a <> null comparison becomes IS NOT NULL.
            var result = VisitBinary(expr, "<>", " IS NOT ");
            _equality = false;
            return result;
        }

        IEnumerable<char> VisitBinary(BinaryExpression expr, string infix, string nullInfix = null)
        {
            var left = VisitNode(expr.Left);
            var right = VisitNode(expr.Right);

            return FormatBinaryInternal(left, right, infix, nullInfix);
        }

        IEnumerable<char> FormatBinaryInternal(IEnumerable<char> left, IEnumerable<char> right, string infix, string nullInfix = null)
        {
            TypedValue value;
            // Only the right operand is checked; when it is a raw parameter key, it is either
            // dropped for a null value or converted to provider syntax.
            if (_selector.Parameters.TryGetValue(right.ToString(), out value))
            {
                if (nullInfix != null && value.Value == null)
                {
                    // The null parameter is removed because NULL is written inline, e.g. a.Name ==
                    // null gives (Name IS NULL).
                    _selector.Parameters.Remove(right.ToString());
                    return FormatBinary(left, "NULL", nullInfix);
                }

                right = _selector.Adapter.Provider.ParameterName(right.ToString());
            }

            return FormatBinary(left, right, infix);
        }

        static IEnumerable<char> FormatBinary(IEnumerable<char> left, IEnumerable<char> right, string infix)
        {
            // Every binary result is parenthesised, so SQL grouping follows the expression tree,
            // e.g. (a+b)*c gives ((a+b)*c).
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}{1}{2})", left, infix, right);
        }

        IEnumerable<char> VisitGreaterThan(BinaryExpression expr)
        {
            return VisitBinary(expr, ">");
        }

        IEnumerable<char> VisitGreaterThanOrEqual(BinaryExpression expr)
        {
            return VisitBinary(expr, ">=");
        }

        IEnumerable<char> VisitLessThan(BinaryExpression expr)
        {
            return VisitBinary(expr, "<");
        }

        IEnumerable<char> VisitLessThanOrEqual(BinaryExpression expr)
        {
            return VisitBinary(expr, "<=");
        }

        IEnumerable<char> VisitAdd(BinaryExpression expr)
        {
            return VisitBinary(expr, "+");
        }

        IEnumerable<char> VisitSubtract(BinaryExpression expr)
        {
            return VisitBinary(expr, "-");
        }

        IEnumerable<char> VisitDivide(BinaryExpression expr)
        {
            return VisitBinary(expr, "/");
        }

        IEnumerable<char> VisitMultiply(BinaryExpression expr)
        {
            return VisitBinary(expr, "*");
        }

        IEnumerable<char> VisitModulo(BinaryExpression expr)
        {
            return VisitBinary(expr, "%");
        }

        IEnumerable<char> VisitAnd(BinaryExpression expr)
        {
            return VisitBinary(expr, "&");
        }

        IEnumerable<char> VisitOr(BinaryExpression expr)
        {
            return VisitBinary(expr, "|");
        }

        IEnumerable<char> VisitAndAlso(BinaryExpression expr)
        {
            // The spaces belong to the infix because FormatBinary adds none; the symbol operators
            // need none.
            return VisitBinary(expr, " AND ");
        }

        IEnumerable<char> VisitOrElse(BinaryExpression expr)
        {
            return VisitBinary(expr, " OR ");
        }

        IEnumerable<char> VisitConvert([NotNull] UnaryExpression expr)
        {
            // Casts and 'as' are dropped and the operand's SQL is used unchanged, e.g. a nullable
            // int column compared with an int.
            return VisitNode(expr.Operand);
        }

        IEnumerable<char> VisitConditional([NotNull] ConditionalExpression expr)
        {
            return string.Format("(CASE WHEN {0} THEN {1} ELSE {2} END)",
                VisitNode(expr.Test),
                VisitNode(expr.IfTrue),
                VisitNode(expr.IfFalse));
        }

        IEnumerable<char> VisitConstant([NotNull] ConstantExpression expr)
        {
            // Non-string enumerables become one parameter per element; strings, although
            // enumerable, stay single values.
            if ((expr.Type != typeof(string)) && typeof(System.Collections.IEnumerable).IsAssignableFrom(expr.Type))
            {
                // The element type comes from the array element type, else the first generic
                // argument, else object, e.g. int[] and List<int> both give int.
                var elementType = expr.Type.GetElementType() ?? expr.Type.GetGenericArguments().FirstOrDefault() ?? typeof(object);
                var paramNames = ((System.Collections.IEnumerable) expr.Value).Cast<object>().Select(v => _selector.AddParameter(v, elementType));
                // The keys are returned raw and comma-joined; SqlListMethodFormat converts them to
                // provider syntax.
                return string.Join(",", paramNames);
            }

            // Returns the raw key, so a parent binary or method visitor can find the value in
            // _selector.Parameters.
            return _selector.AddParameter(expr.Value, expr.Type);
        }

        IEnumerable<char> VisitMember([NotNull] MemberExpression expr)
        {
            var member = expr.Member;
            var memberType = TypeHelper.GetMemberType(member);

            // A static field or property has no instance expression; its current value is read now
            // and sent as a parameter.
            if (expr.Expression == null)
            {
                object value = TypeHelper.GetMemberValue(expr, member);
                return _selector.AddParameter(value, memberType);
            }

            switch (expr.Expression.NodeType)
            {
                // A captured local variable appears as a field on a constant closure object, and
                // its value is read from that object.
                case ExpressionType.Constant:

                    object value1 = TypeHelper.GetMemberValue(((ConstantExpression) expr.Expression).Value, member);
                    return _selector.AddParameter(value1, memberType);

                case ExpressionType.MemberAccess:

                    var memberExpr = (MemberExpression)expr.Expression;

                    // A property of a related object reached from the lambda parameter, such as
                    // a.Customer.Name, becomes a joined column; any other chain is evaluated in
                    // .NET and sent as a parameter.
                    if (memberExpr.Expression is ParameterExpression)
                        return CreateJoin(expr, memberExpr);
                    value1 = TypeHelper.GetMemberValue
                        (Expression.Lambda(memberExpr).Compile().DynamicInvoke(),
                            member);
                    return _selector.AddParameter(value1, memberType);

                   

                // A direct member of the lambda parameter maps to a column: unknown members use
                // their CLR name, creatable fields their DB name, and non-creatable ones their
                // SelectText.
                case ExpressionType.Parameter:
                    var adapter = _selector.Adapter;
                    var fieldDef = adapter.GetFieldDefByClrName(member.Name);

                    string fieldName;

                    if (fieldDef == null)
                        fieldName = adapter.Provider.ObjectName(member.Name);
                    else if (fieldDef.IsCreatable)
                        fieldName = adapter.DbFieldName(fieldDef);
                    else
                        fieldName = fieldDef.SelectText;

                    // Outside = and <>, a bool column becomes (column=value) with the value true,
                    // or false under NOT, so it forms a complete SQL condition.
                    if (!_equality && memberType == typeof(bool))
                    {
                        var rh = VisitConstant(Expression.Constant(!_not));
                        return FormatBinaryInternal(fieldName, rh, "=");
                    }

                    return fieldName;
                default:
                    throw new NotSupportedException("MemberExpression not supported: " + expr.Expression);
            }
        }

        string CreateJoin([NotNull] MemberExpression expr, [NotNull] MemberExpression memberExpr)
        {
            // you selected using DbForeignKey property
            // convert: where a.Customer.Name to: where am.ClassName
            // and create join on Memo.CustomerId = Customer.CustomerId
            var attr = TypeHelper.GetAttribute<DbForeignKeyAttribute>(memberExpr.Member);
            // Without a DbForeignKey attribute, the property's own type is the joined table, its
            // identity column is the target, and the local key is the property name plus Id, e.g.
            // Customer gives CustomerId.
            var foreignType = attr?.ForeignType ?? TypeHelper.GetMemberType(memberExpr.Member);
            var fraAdapter = Factory.GetTableAdapter (foreignType);

            var foreignDef = fraAdapter.GetFieldDefByClrName(expr.Member.Name);
            string foreignColumn = attr?.ForeignId ?? fraAdapter.IdentityField.DbName;
            string localColumn = attr?.ForeignKey ?? memberExpr.Member.Name + "Id";

            // Joins is created on first use and keyed by alias; each call stores one LEFT join
            // under the alias that GetUniqueName returns for the table name.
            if (_selector.Joins == null)
                _selector.Joins = new Dictionary<string, string>();

            var provider = _selector.Adapter.Provider;
            var aliasName = fraAdapter.TableName.GetUniqueName();
            _selector.Joins[aliasName] = provider.JoinQuery("LEFT", aliasName, fraAdapter, foreignColumn, _selector.Adapter, localColumn);

           
            // The result is the foreign field's DB name qualified by the join alias, with both
            // names quoted by the provider.
            return string.Format("{0}.{1}", provider.ObjectName (aliasName), provider.ObjectName (foreignDef.DbName));
        }

        IEnumerable<char> VisitParameter(ParameterExpression expr)
        {
            // A lambda parameter referenced on its own is written as a query parameter of the same
            // name.
            return _selector.Adapter.Provider.ParameterName(expr.Name);
        }
    }
}
