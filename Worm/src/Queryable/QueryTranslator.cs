/*
 * Turns a LINQ expression tree into SQL text plus a parameter list. Translate first splits the
 * tree with QueryFilter, then walks only the server part. Each operator wraps its source's SQL as
 * a derived table aliased T1, T2, …, so subquery nesting mirrors method-call nesting. Several
 * flags tell member and binary nodes where they sit: WHERE, projection, new-expression or
 * ordering. T-SQL-style syntax such as TOP, OFFSET … ROWS and derived-table column lists is
 * emitted, with names and parameter markers formatted by the adapter's provider. Translate resets
 * only the output and parameters, so the alias counter, grouping info and projection lambda carry
 * over if an instance is reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Collections;

namespace Worm.Queryable
{
    internal sealed class QueryTranslator : ExpressionVisitor
    {
        #region Props

        /// <summary>
        /// Created by Translate; calling Out before Translate fails on a null builder.
        /// </summary>
        private StringBuilder _out;
        /// <summary>
        /// Alias counter. AsNewTableContext increments it before use, so the first derived table is
        /// T1.
        /// </summary>
        private int _tableContext;
        private DbParameters _parameters;
        private readonly TableAdapter _adapter;
        /// <summary>
        /// While true, OrderBy/ThenBy calls leave out " OFFSET 0 ROWS" because an enclosing Skip or
        /// ThenBy appends its own clause to the same ORDER BY.
        /// </summary>
        private bool _skipOffset;

        private Provider.DbProvider Provider { get { return _adapter.Provider; } }
        /// <summary>
        /// Filled by GroupBy and handed to TranslatedQuery, which receives only the key lambda and
        /// source expression.
        /// </summary>
        private readonly GroupingInfo _groupingInfo;

        /// <summary>
        /// When set, a bare bool member is rewritten as a comparison with true, because SQL has no
        /// boolean column predicate.
        /// </summary>
        private bool _inWhere;
        /// <summary>
        /// Set while visiting the arguments of a new-expression. It changes which alias a join
        /// subquery correlates to and makes the join add a column alias.
        /// </summary>
        private bool _inNew;
        /// <summary>
        /// 0 outside a projection. Select sets it to 1, and OutSelect raises it after each item so
        /// later items get a comma. Trace: first item sees 1, gets no comma, becomes 2; the second
        /// sees 2 and gets ", ".
        /// </summary>
        private int _inSelect;
        /// <summary>
        /// Each Select overwrites this. Sources are visited after their outer Select, so the
        /// innermost Select visited last is the one passed to TranslatedQuery.
        /// </summary>
        private LambdaExpression _lambdaNew;

        #endregion

        public QueryTranslator(TableAdapter adapter)
        {
            _adapter = adapter;
            _groupingInfo = new GroupingInfo();
        }

        private void Out(string text)
        {
            _out.Append(text);
        }

        /// <summary>
        /// Outside a projection (_inSelect 0) this is a plain append. See _inSelect for the comma
        /// rule.
        /// </summary>
        private void OutSelect(string text)
        {
            if (_inSelect > 1)
                Out(", ");
            if (_inSelect > 0)
                _inSelect++;
            Out(text);
        }

        internal TranslatedQuery Translate(Expression expression)
        {
            // The local part is not translated here; it travels with the result for evaluation
            // after the query runs.
            var ex = new QueryFilter(_adapter).Filter(expression);
            _out = new StringBuilder();
            _parameters = new DbParameters();
            Visit(ex.ServerExpression);
            return new TranslatedQuery(_adapter, _out.ToString(), _parameters, _groupingInfo, _lambdaNew, ex.LocalExpression);
        }

        /// <summary>
        /// Lambda arguments to Queryable methods arrive wrapped in Quote nodes; all layers are
        /// removed so callers can cast to LambdaExpression.
        /// </summary>
        private static Expression StripQuotes(Expression e)
        {
            while (e.NodeType == ExpressionType.Quote)
                e = ((UnaryExpression)e).Operand;
            return e;
        }

        /// <summary>
        /// Emits only the argument values, comma-separated through OutSelect. Member names of the
        /// anonymous type are not written; mapping back to them relies on the stored projection
        /// lambda.
        /// </summary>
        protected override Expression VisitNew(NewExpression n)
        {
            _inNew = true;
            foreach (var a in n.Arguments)
                Visit(a);
            _inNew = false;
            return n;
        }

        protected override Expression VisitMethodCall(MethodCallExpression m)
        {
            var args = m.Arguments;
            bool value;
            LambdaExpression lambda;
            // Dispatch is by method name only, so Queryable and Enumerable overloads with the same
            // name share one translation.
            if (m.Method.DeclaringType == typeof(System.Linq.Queryable) || m.Method.DeclaringType == typeof(Enumerable))
            {
                switch (m.Method.Name)
                {
                    case "AsEnumerable":
                        return Visit(args[0]);

                    case "Skip":
                        // OFFSET needs an ORDER BY. When the source is already an ordering, the
                        // offset is appended to that same ORDER BY instead of nesting. Example:
                        // OrderBy(x => x.A).Skip(5) ends in "ORDER BY [A] OFFSET <param> ROWS".
                        // The old flag is restored afterwards for enclosing calls.
                        var orderedBy = (args[0] as MethodCallExpression)?.Method.Name;
                        if (orderedBy == "OrderBy" || orderedBy == "OrderByDescending" || orderedBy == "ThenBy" || orderedBy == "ThenByDescending")
                        {
                            value = _skipOffset;
                            _skipOffset = true;
                            Visit(args[0]);
                            _skipOffset = value;
                            Out(" OFFSET ");
                            Visit(StripQuotes(args[1]));
                            Out(" ROWS");
                            return m;
                        }
                        // Unordered source: an arbitrary ORDER BY (SELECT NULL) satisfies OFFSET's
                        // requirement without imposing a sort.
                        Out("SELECT * FROM (");
                        Visit(args[0]);
                        Out(") ");
                        Out(AsNewTableContext());
                        Out(" ORDER BY (SELECT NULL) OFFSET ");
                        Visit(StripQuotes(args[1]));
                        Out(" ROWS");
                        return m;

                    case "Take":
                        // The count is visited before the source because TOP precedes FROM.
                        // Parameters are numbered in text order, so its parameter comes first.
                        Out("SELECT TOP (");
                        Visit(StripQuotes(args[1]));
                        Out(") * FROM (");
                        Visit(args[0]);
                        Out(") ");
                        Out(AsNewTableContext());
                        return m;

                    case "Count":
                        // Inside a projection, such as over grouped rows, Count names the [Count]
                        // column that GroupBy produces rather than building a subquery.
                        if (_inSelect > 0)
                            OutSelect("[Count]");
                        else
                        {
                            Out("SELECT COUNT(*) FROM (");
                            Visit(args[0]);
                            Out(") ");
                            Out(AsNewTableContext());
                            // The predicate overload filters the derived table before counting.
                            if (args.Count > 1)
                            {
                                Out(" WHERE ");
                                _inWhere = true;
                                Visit(((LambdaExpression) StripQuotes(args[1])).Body);
                                _inWhere = false;
                            }
                        }
                        return m;

                    case "Any":
                        if (_inSelect > 0)
                            OutSelect("[Any]");
                        else
                        {
                            // HAVING with no GROUP BY treats all rows as one group. The result is
                            // one row holding 1 when any row matches and no rows when none match.
                            Out("SELECT (1) FROM (");
                            Visit(args[0]);
                            Out(") ");
                            Out(AsNewTableContext());
                            if (args.Count > 1)
                            {
                                Out(" WHERE ");
                                _inWhere = true;
                                Visit(((LambdaExpression) StripQuotes(args[1])).Body);
                                _inWhere = false;
                            }
                            Out(" HAVING COUNT(*) > 0");
                        }
                        return m;

                    // With a selector the lambda is visited to produce the summed expression.
                    // Without one the source is assumed to be single-column, named [Value] below.
                    case "Sum":
                        Out("SELECT SUM(");
                        if (args.Count > 1)
                            Visit(StripQuotes(args[1]));
                        else
                            Out("[Value]");
                        Out(") FROM (");
                        Visit(args[0]);
                        Out(") ");
                        Out(AsNewTableContext());
                        // The column list after the alias renames the source's only column to
                        // [Value] so SUM([Value]) can refer to it.
                        if (args.Count == 1)
                            Out(" ([Value])");
                        return m;

                    case "Select":
                        Out("SELECT ");
                        // Projection items are emitted before FROM; the counter is cleared before
                        // the source is visited so source columns get no select commas.
                        _inSelect = 1;
                        lambda = (LambdaExpression) StripQuotes(args[1]);
                        _lambdaNew = lambda;
                        Visit(lambda.Body);
                        _inSelect = 0;
                        Out(" FROM (");
                        Visit(args[0]);
                        Out(") ");
                        Out(AsNewTableContext());
                        return m;

                    case "Distinct":
                        Out("SELECT DISTINCT * FROM (");
                        Visit(args[0]);
                        Out(") ");
                        Out(AsNewTableContext());
                        return m;

                    // The source becomes a derived table, so the predicate references the source's
                    // columns by name through the new alias.
                    case "Where":
                        Out("SELECT * FROM (");
                        Visit(args[0]);
                        Out(") ");
                        Out(AsNewTableContext());
                        Out(" WHERE ");
                        _inWhere = true;
                        Visit(((LambdaExpression) StripQuotes(args[1])).Body);
                        _inWhere = false;
                        return m;

                    // The ORDER BY is appended straight to the source's SQL, not wrapped, so it
                    // sorts that SELECT. OFFSET 0 ROWS keeps the ORDER BY valid if the text later
                    // becomes a derived table.
                    case "OrderBy":
                        Visit(args[0]);
                        Out(" ORDER BY ");
                        Visit(((LambdaExpression) StripQuotes(args[1])).Body);
                        if (!_skipOffset)
                            Out(" OFFSET 0 ROWS");
                        return m;

                    case "OrderByDescending":
                        Visit(args[0]);
                        Out(" ORDER BY ");
                        Visit(((LambdaExpression) StripQuotes(args[1])).Body);
                        Out(" DESC");
                        if (!_skipOffset)
                            Out(" OFFSET 0 ROWS");
                        return m;

                    case "ThenBy":
                        // The preceding ordering is visited with offsets suppressed, so the offset
                        // is written once, after the last key. Example: OrderBy(a).ThenBy(b) gives
                        // "ORDER BY a, b OFFSET 0 ROWS".
                        value = _skipOffset;
                        _skipOffset = true;
                        Visit(args[0]);
                        _skipOffset = value;
                        Out(", ");
                        Visit(((LambdaExpression) StripQuotes(args[1])).Body);
                        if (!_skipOffset)
                            Out(" OFFSET 0 ROWS");
                        return m;

                    case "ThenByDescending":
                        value = _skipOffset;
                        _skipOffset = true;
                        Visit(args[0]);
                        _skipOffset = value;
                        Out(", ");
                        Visit(((LambdaExpression) StripQuotes(args[1])).Body);
                        Out(" DESC");
                        if (!_skipOffset)
                            Out(" OFFSET 0 ROWS");
                        return m;

                    // First and FirstOrDefault produce identical SQL; the optional predicate
                    // filters before TOP 1.
                    case "First":
                    case "FirstOrDefault":
                        Out("SELECT TOP 1 * FROM (");
                        Visit(args[0]);
                        Out(") ");
                        Out(AsNewTableContext());
                        if (args.Count > 1)
                        {
                            Out(" WHERE ");
                            _inWhere = true;
                            Visit(((LambdaExpression) StripQuotes(args[1])).Body);
                            _inWhere = false;
                        }
                        return m;

                    // The key is visited twice, once for the select list and once for GROUP BY, so
                    // any constant in it becomes two parameters. Only [Key] and [Count] are
                    // selected; group elements are not fetched.
                    case "GroupBy":
                        _groupingInfo.Key = (LambdaExpression)StripQuotes(args[1]);
                        _groupingInfo.Subquery = args[0];

                        Out("SELECT ");
                        Visit(_groupingInfo.Key.Body);
                        Out(" AS [Key], COUNT(*) AS [Count] FROM (");
                        Visit(_groupingInfo.Subquery);
                        Out(") ");
                        Out(AsNewTableContext());
                        Out(" GROUP BY ");
                        Visit(_groupingInfo.Key.Body);
                        return m;
                }
            }
            else if (m.Method.DeclaringType == typeof(string))
            {
                switch (m.Method.Name)
                {
                    // The search value is concatenated with '%' inside SQL, so it is still sent as
                    // a parameter rather than inlined.
                    case "Contains":
                        Visit(m.Object);
                        Out(" LIKE CONCAT('%', ");
                        Visit(args[0]);
                        Out(", '%')");
                        return m;

                    case "StartsWith":
                        Visit(m.Object);
                        Out(" LIKE CONCAT(");
                        Visit(args[0]);
                        Out(", '%')");
                        return m;

                    case "EndsWith":
                        Visit(m.Object);
                        Out(" LIKE CONCAT('%', ");
                        Visit(args[0]);
                        Out(")");
                        return m;

                    // Trimming both ends is built from LTRIM inside RTRIM.
                    case "Trim":
                        Out("LTRIM(RTRIM(");
                        Visit(m.Object);
                        Out("))");
                        return m;
                }
            }

            // Matches any static two-argument int Compare, such as string.Compare, regardless of
            // declaring type. Each operand is visited twice, duplicating its parameters.
            if (m.Method.IsStatic &&
                    m.Method.Name == "Compare" &&
                    m.Method.ReturnType == typeof(int) &&
                    m.Arguments.Count == 2)
            {
                Out("(CASE WHEN ");
                Visit(args[0]);
                Out(" = ");
                Visit(args[1]);
                Out(" THEN 0 WHEN ");
                Visit(args[0]);
                Out(" < ");
                Visit(args[1]);
                Out(" THEN -1 ELSE 1 END)");
                return m;
            }

            // Matches static two-argument Contains, such as Enumerable.Contains(list, x).
            // Enumerable's switch above has no Contains case, so it falls through to here;
            // instance Contains calls on collections don't match. The item is written before IN
            // and the collection after.
            if (m.Method.IsStatic &&
                    m.Method.Name == "Contains" &&
                    m.Method.ReturnType == typeof(bool) &&
                    m.Arguments.Count == 2)
            {
                Out("(");
                var bak = _inWhere;
                // Cleared so a bool item is written as its column rather than rewritten into an "=
                // true" comparison inside the IN test.
                _inWhere = false;
                Visit(args[1]);
                _inWhere = bak;
                Out(" IN (");
                var start = _out.Length;
                Visit(args[0]);
                // An empty collection adds no parameter names, which would leave "IN ()". This
                // subquery returns no rows instead, so the test is false.
                if (_out.Length == start)
                    Out("SELECT NULL WHERE 1 = 0");
                Out("))");
                return m;
            }
            throw new NotSupportedException("The method '" + m.Method.Name + "' is not supported");
        }

        private string AsNewTableContext() { return "AS T" + ++_tableContext; }
        /// <summary>
        /// Reads the counter without advancing it. An offset of 1 names the alias that the next
        /// AsNewTableContext will assign.
        /// </summary>
        private string TableContext(int offset = 0) { return "T" + (_tableContext + offset); }

        protected override Expression VisitUnary(UnaryExpression u)
        {
            switch (u.NodeType)
            {
                case ExpressionType.Not:
                    Out(" NOT ");
                    Visit(u.Operand);
                    break;

                // Casts add no SQL; the operand is emitted as is, relying on the database's own
                // conversion.
                case ExpressionType.Convert:
                    Visit(u.Operand);
                    break;

                default:
                    throw new NotSupportedException($"The unary operator '{u.NodeType}' is not supported");
            }
            return u;
        }

        protected override Expression VisitBinary(BinaryExpression b)
        {
            // In a projection the whole binary counts as one select item. OutSelect("") writes its
            // comma and advances the counter, then the counter is zeroed so operands add no
            // commas, and it is restored at the end. Trace for new { x.A, S = x.B + x.C }: "[A],
            // ([B] + [C])".
            var sel = _inSelect;
            if (sel > 0)
            {
                OutSelect("");
                sel = _inSelect;
                _inSelect = 0;
            }
            // Every binary is parenthesised, so the SQL keeps the C# tree's grouping whatever
            // SQL's precedence would be.
            Out("(");
            switch (b.NodeType)
            {
                case ExpressionType.Equal:
                    // "= NULL" never matches in SQL, so a null right operand becomes IS NULL. Only
                    // the right side is checked.
                    if (IsNull(b.Right))
                    {
                        Visit(b.Left);
                        Out(" IS NULL");
                    }
                    else
                        VisitBinary(b, " = ");
                    break;

                case ExpressionType.NotEqual:
                    if (IsNull(b.Right))
                    {
                        Visit(b.Left);
                        Out(" IS NOT NULL");
                    }
                    else
                        VisitBinary(b, " <> ");
                    break;

                case ExpressionType.AndAlso:
                    VisitBinary(b, " AND ");
                    break;

                case ExpressionType.OrElse:
                    VisitBinary(b, " OR ");
                    break;

                case ExpressionType.LessThan:
                    VisitBinary(b, " < ");
                    break;

                case ExpressionType.LessThanOrEqual:
                    VisitBinary(b, " <= ");
                    break;

                case ExpressionType.GreaterThan:
                    VisitBinary(b, " > ");
                    break;

                case ExpressionType.GreaterThanOrEqual:
                    VisitBinary(b, " >= ");
                    break;

                case ExpressionType.Add:
                    VisitBinary(b, " + ");
                    break;

                case ExpressionType.Subtract:
                    VisitBinary(b, " - ");
                    break;

                case ExpressionType.Multiply:
                    VisitBinary(b, " * ");
                    break;

                case ExpressionType.Divide:
                    VisitBinary(b, " / ");
                    break;

                default:
                    throw new NotSupportedException($"The binary operator '{b.NodeType}' is not supported");

            }
            Out(")");
            _inSelect = sel;
            return b;
        }

        private static bool IsNull(Expression expr)
        {
            // One cast around a null constant is looked through, so a typed null still counts as
            // null.
            if (expr.NodeType == ExpressionType.Convert)
                expr = ((UnaryExpression)expr).Operand;

            if (expr.NodeType == ExpressionType.Constant && ((ConstantExpression)expr).Value == null)
                return true;

            return false;
        }

        private void VisitBinary(BinaryExpression b, string op)
        {
            Visit(b.Left);
            Out(op);
            Visit(b.Right);
        }

        protected override Expression VisitConstant(ConstantExpression c)
        {
            // The query root becomes the base SELECT from the adapter's table. Computed fields are
            // added after *, and the adapter's prefilter is applied before any user predicate.
            if (c.Value is IQueryable)
            {
                Out("SELECT *");
                foreach (var s in GetCustomFields(_adapter))
                {
                    Out(", ");
                    Out(s);
                }
                Out(" FROM ");
                Out(Provider.ObjectName(_adapter.TableName));
                if (!String.IsNullOrEmpty(_adapter.Prefilter))
                {
                    Out(" WHERE ");
                    Out(_adapter.Prefilter);
                }
            }
            else if (c.Value == null)
                Out("NULL");
            else
            {
                Out(AddParameter(c.Value));
            }
            return c;
        }

        /// <summary>
        /// Only fields with SelectText contribute, each written as "&lt;provider text&gt; AS
        /// &lt;column name&gt;".
        /// </summary>
        private static IEnumerable<string> GetCustomFields(TableAdapter adapter)
        {
            return adapter.Fields.Where(f => !String.IsNullOrEmpty(f.SelectText))
                    .Select(f => adapter.Provider.CustomText(f.SelectText, f.DbName)
                    + " AS " + adapter.Provider.ObjectName(f.DbName));
        }

        protected override Expression VisitMember(MemberExpression m)
        {
            var member = m.Member;
            object val;
            // A static member has no instance expression. Its value is read now and sent as a
            // parameter.
            if (m.Expression == null)
            {
                val = TypeHelper.GetMemberValue(m, member, null);
                Out(AddParameter(val, TypeHelper.GetMemberType(member)));
                return m;
            }

            // Example: Where(x => x.Active) becomes "([Active] = <param true>)". The flag is
            // cleared during the rewrite because the Equal node's left side is this same member,
            // which would otherwise be rewritten again without end.
            if (_inWhere && TypeHelper.GetMemberType(member) == typeof(bool))
            {
                _inWhere = false;
                Visit(Expression.Equal(m, Expression.Constant(true)));
                _inWhere = true;
                return m;
            }

            switch (m.Expression.NodeType)
            {
                // A captured local is a field on a constant closure object. Its current value is
                // read and parameterised.
                case ExpressionType.Constant:
                    val = TypeHelper.GetMemberValue(((ConstantExpression)m.Expression).Value, member, null);
                    OutSelect(AddParameter(val, TypeHelper.GetMemberType(member)));
                    return m;

                // When the inner member sits on the lambda parameter (x.Customer.Name), it is a
                // navigation and becomes a join subquery. Otherwise exactly two member levels over
                // a constant are read as a value.
                case ExpressionType.MemberAccess:
                    var memberExpr = (MemberExpression)m.Expression;
                    if (memberExpr.Expression is ParameterExpression)
                        return CreateJoin(m, memberExpr);

                    var expMember = memberExpr.Member;
                    val = TypeHelper.GetMemberValue(TypeHelper.GetMemberValue(((ConstantExpression)memberExpr.Expression).Value, expMember, null), member, null);
                    OutSelect(AddParameter(val, TypeHelper.GetMemberType(member)));
                    return m;

                // A property of the row maps to its column's database name, falling back to the
                // CLR name when no field definition exists.
                case ExpressionType.Parameter:
                    var f = _adapter.GetFieldDefByClrName(member.Name);
                    var name = f != null ? f.DbName : member.Name;
                    OutSelect(Provider.ObjectName(name));
                    return m;
            }
            throw new NotSupportedException("The member '" + m.Member.Name + "' is not supported");
        }

        /// <summary>
        /// Builds a correlated scalar subquery rather than a JOIN. Without the attribute, the
        /// foreign table comes from the navigation member's type and the key column is the member
        /// name plus "Id". Example: x.Customer.Name reads the foreign Name column where the foreign
        /// identity equals the row's CustomerId.
        /// </summary>
        private Expression CreateJoin(MemberExpression expr, MemberExpression memberExpr)
        {
            var foreignKeyAttribute = TypeHelper.GetAttribute<DbForeignKeyAttribute>(memberExpr.Member);
            var foreignTable = Factory.GetTableAdapter(foreignKeyAttribute?.ForeignType ?? TypeHelper.GetMemberType(memberExpr.Member));
            var foreignField = foreignTable.GetFieldDefByClrName(expr.Member.Name);
            var key = foreignKeyAttribute?.ForeignKey ?? memberExpr.Member.Name + "Id";
            OutSelect("(SELECT ");
            Out(Provider.ObjectName(foreignField.DbName));
            Out(" FROM ");
            Out(Provider.ObjectName(foreignTable.TableName));
            Out(" WHERE ");
            Out(Provider.ObjectName(foreignTable.IdentityField.DbName));
            Out(" = ");
            // In a projection the select list is written before the outer FROM gets its alias, so
            // the alias is one past the counter. In a WHERE the alias has already been assigned.
            Out(TableContext(_inNew ? 1 : 0));
            Out(".");
            Out(Provider.ObjectName(key));
            Out(")");
            // Names the subquery column after the foreign field so the projected result has a
            // usable column name.
            if (_inNew)
            {
                Out(" AS ");
                Out(Provider.ObjectName(foreignField.DbName));
            }
            return expr;
        }

        /// <summary>
        /// Returns SQL text naming the parameter or parameters. A null with no known type becomes
        /// an object-typed parameter, returned without provider formatting.
        /// </summary>
        private string AddParameter(object value, Type type = null)
        {
            if (type == null)
            {
                if (value != null)
                    type = value.GetType();
                else
                    return _parameters.AddAndGetName(null, typeof(object));
            }
            // string is excluded because it is IEnumerable<char>. Any other collection becomes one
            // parameter per element, with names joined by commas for IN lists; for example, an
            // array of three ints yields three names. An empty collection yields "", which
            // Contains checks for.
            if (type != typeof(string)
                && typeof(IEnumerable).IsAssignableFrom(type))
            {
                // A generic collection takes its first type argument as the element type;
                // otherwise the array element type is used.
                var genType = type.IsGenericType
                    ? type.GetGenericArguments()[0]
                    : type.GetElementType();
                var arr = _parameters.AddAndGetNames((IEnumerable)value, genType);
                return String.Join(",", arr.Select(p => Provider.ParameterName(p)));
            }
            else
            {
                // A Type value cannot be sent directly, so TypeResolver turns it into a name and
                // the parameter becomes a string.
                if (type == typeof(Type))
                {
                    value = TypeResolver.ResolveName((Type)value);
                    type = typeof(string);
                }
            }
            return Provider.ParameterName(_parameters.AddAndGetName(value, type));
        }
    }
}
