/*
 * Reads display metadata for the member picked by a lambda such as x => x.Name, to use as a label
 * or format string. GetName and GetDisplayFormat both find the member through GetMemberExpression,
 * then read DisplayAttribute or DisplayFormatAttribute from it.
 */
using System;
using System.Linq.Expressions;
using Worm;

namespace Logistyka.Web.Extensions
{
    public static class ExpressionExtensions
    {
        public static string GetName<T>(this Expression<Func<T, object>> expression)
        {
            var memberExp = GetMemberExpression(expression);
            var member = memberExp?.Member;

            if (member == null)
            {
                return null;
            }

            // A non-empty DisplayAttribute name wins; otherwise the member's own name is used.
            var name = member.GetAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>()?.Name;

            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }

            return member.Name;
        }

        public static string GetDisplayFormat<T>(this Expression<Func<T, object>> expression)
        {
            var memberExp = GetMemberExpression(expression);
            var member = memberExp?.Member;

            return member?.GetAttribute<System.ComponentModel.DataAnnotations.DisplayFormatAttribute>()?.DataFormatString;
        }

        public static MemberExpression GetMemberExpression<T>(this Expression<Func<T, object>> exp)
        {
            // A value-type member such as x => x.Count is boxed to object, so the body is a
            // Convert UnaryExpression wrapping the member access. Unwrapping it covers that case,
            // and any other body, such as a method call, yields null.
            var hasUnary = exp.Body as UnaryExpression;
            var memberExp = exp.Body as MemberExpression;

            if (memberExp == null)
            {
                memberExp = hasUnary?.Operand as MemberExpression;
            }

            return memberExp;
        }
    }
}
