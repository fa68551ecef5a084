/*
 * Visits a LINQ expression to split it into a server part and a local part. VisitMethodCall
 * descends through each call's source argument before handling the call itself, so the innermost
 * call is handled first. In a Where, comparisons that use instance members with no database field
 * are replaced or trimmed, and the original predicate is kept as a local predicate. Local
 * predicates from several Where calls are joined with AndAlso. Any method reached after a local
 * predicate exists is rebuilt as an Enumerable call over a local Where and stored, and the server
 * chain stops at that method's source. Filter as shown returns the expression as both original and
 * server expression, with no local part, and does not run the visitor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Worm.Queryable
{
	/// <summary>
	/// Linq query filters.
	/// Disallow usage of instance members.
	/// </summary>
	public sealed class QueryFilter : ExpressionVisitor
	{
		private readonly TableAdapter _adapter;
		/// <summary>
		/// Counts the local operands found in the current Where body. It is reset before each body
		/// is visited.
		/// </summary>
		private int _localFields;
		private Expression _localPredicate;
		private ReadOnlyCollection<ParameterExpression> _localPredicateParameters;
		/// <summary>
		/// Holds the call that follows a local predicate, rebuilt over Enumerable with the local
		/// Where as its source.
		/// </summary>
		private MethodCallExpression _localAgregator;

		public QueryFilter(TableAdapter adapter)
		{
			_adapter = adapter;
		}

		public FilteredQuery Filter(Expression expression)
		{
			return new FilteredQuery(expression, expression, null);
		}

		protected override Expression VisitMethodCall(MethodCallExpression e)
		{
			var args = e.Arguments;

			// Calls from other classes are returned unchanged, and their arguments are not
			// visited.
			if (e.Method.DeclaringType != typeof(System.Linq.Queryable) && e.Method.DeclaringType != typeof(Enumerable))
			{
				return e;
			}
			var method = e.Method.Name;
			if (method == "Where")
			{
				// Visiting the source first handles inner calls before this one, so a local
				// predicate from an inner Where is already recorded.
				var source = Visit(args[0]);
				var lambda = StripQuotesLambda(args[1]);
				_localFields = 0;
				var filter = Visit(lambda.Body);
				// When any operand needed local evaluation, the whole original lambda is kept
				// locally, not the trimmed one.
				if (_localFields > 0)
				{
					AddLocalPredicate(lambda);
				}
				// The server Where keeps the original parameters with the trimmed body.
				return Expression.Call(e.Method, source, Expression.Lambda(filter, lambda.Parameters));
			}

			var ss = new Expression[args.Count];
			ss[0] = Visit(args[0]);
			for (var i = 1; i < args.Count; i++)
			{
				// Only the source argument is visited. Selectors and other arguments are kept as
				// they are.
				ss[i] = args[i];
			}
			var enumerable = ss;

			if (_localPredicate != null)
			{
				AddLocalAgregator(e.Method, enumerable);
				// The server chain drops this call, and only its source goes on to the server.
				return ss[0];
			}
			return Expression.Call(e.Method, enumerable);
		}

		private void AddLocalAgregator(MethodInfo method, IEnumerable<Expression> args)
		{
			var argTypes = args.Select(a => a.Type).ToArray();
			var sourceElementType = args.First().Type.GetGenericArguments();
			// The generic arguments are the source element type followed by the types of the
			// remaining arguments.
			var enumArgTypes = new[] { sourceElementType[0] }.Concat(argTypes.Skip(1)).ToArray();
			var enumerableMethod = MakeGenericMethod(typeof(Enumerable), method.Name, enumArgTypes, argTypes.Length);
			var whereMethod = MakeGenericMethod(typeof(Enumerable), "Where", sourceElementType, 2);
			// Stands in for the server result as an IQueryable of the element type.
			var source = Expression.Parameter(typeof(IQueryable<>).MakeGenericType(sourceElementType[0]), "source");
			var filter = Expression.Call(whereMethod, source, Expression.Lambda(_localPredicate, _localPredicateParameters));
			var argss = args.ToArray();
			argss[0] = filter;
			_localAgregator = Expression.Call(enumerableMethod, argss);
		}

		private MethodInfo MakeGenericMethod(Type type, string name, Type[] genArgs, int paramsCount)
		{
			// Overloads are matched only by name, parameter count and generic-argument count, and
			// First takes the first match.
			return type.GetMethods(BindingFlags.Static | BindingFlags.Public)
				.Where(m => m.IsGenericMethodDefinition && m.Name == name)
				.Select(m => new { Method = m, GenArgs = m.GetGenericArguments(), Params = m.GetParameters() })
				.Where(x => x.Params.Length == paramsCount && x.GenArgs.Length == genArgs.Length)
				.Select(x => x.Method)
				.First()
				.MakeGenericMethod(genArgs);
		}

		private void AddLocalPredicate(LambdaExpression lambda)
		{
			if (_localPredicate == null)
			{
				_localPredicateParameters = lambda.Parameters;
				_localPredicate = lambda.Body;
			}
			else
			{
				// Later predicates are invoked with the first Where's parameters, so every local
				// predicate shares one parameter. For example, Where(a => P(a)).Where(b => Q(b))
				// becomes P(a) && Invoke(b => Q(b), a).
				_localPredicate = Expression.AndAlso(_localPredicate, Expression.Invoke(lambda, _localPredicateParameters));
			}
		}

		protected override Expression VisitBinary(BinaryExpression e)
		{
			// An operand is local when it reads an instance field or property whose name has no
			// field definition in the adapter. The cast holds because IsInstanceMember accepts
			// only member access.
			var leftInstance = IsInstanceMember(e.Left) && !IsDb((MemberExpression)e.Left);
			var rightInstance = IsInstanceMember(e.Right) && !IsDb((MemberExpression)e.Right);
			if (leftInstance || rightInstance)
			{
				_localFields++;
				// true == true replaces a dropped comparison so the server test passes every row,
				// leaving the real check to the local predicate.
				var newe = Expression.Equal(Expression.Constant(true), Expression.Constant(true));
				if (leftInstance && rightInstance)
				{
					return newe;
				}
				// In an AndAlso, the local side is dropped and the other side is kept without
				// being visited. For example, p.Local && p.Id == 1 becomes p.Id == 1.
				if (e.NodeType == ExpressionType.AndAlso && leftInstance)
				{
					return e.Right;
				}
				if (e.NodeType == ExpressionType.AndAlso)
				{
					return e.Left;
				}
				if (e.NodeType == ExpressionType.Equal || e.NodeType == ExpressionType.NotEqual || e.NodeType == ExpressionType.OrElse)
				{
					return newe;
				}
				// Other operators with a local operand, such as < or >, are returned unchanged.
				return e;
			}

			// When neither direct operand is local, both are visited, so nested AndAlso and OrElse
			// nodes are examined in turn.
			var left = Visit(e.Left);
			var right = Visit(e.Right);

			return e.Update(left, e.Conversion, right);
		}

		private bool IsDb(MemberExpression e)
		{
			// The lookup uses the CLR member name. A member with no field definition counts as
			// local.
			return _adapter.GetFieldDefByClrName(e.Member.Name) != null;
		}

		private static bool IsInstanceMember(Expression e)
		{
			if (e.NodeType != ExpressionType.MemberAccess)
			{
				return false;
			}

			var member = ((MemberExpression)e).Member;
			switch (member.MemberType)
			{
				case MemberTypes.Field:
					return !((FieldInfo)member).IsStatic;
				case MemberTypes.Property:
					// A property counts as an instance member when its getter is not static.
					return !((PropertyInfo)member).GetGetMethod().IsStatic;
			}
			return false;
		}

		private static LambdaExpression StripQuotesLambda(Expression e)
		{
			// Queryable methods receive their lambdas wrapped in Quote nodes, which are unwrapped
			// here. Anything other than a lambda underneath makes the cast throw.
			while (e.NodeType == ExpressionType.Quote)
			{
				e = ((UnaryExpression)e).Operand;
			}
			return (LambdaExpression)e;
		}
	}
}
