/*
 * Builds compiled getter and setter delegates for a property or field, so values can be read and
 * written through object-typed calls. The constructor picks the property or field path by
 * MemberType, and each path compiles one expression tree per direction. A delegate is left null
 * where the member cannot be read or written. The non-generic base class gives accessors for
 * different object types one common type.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using System.CodeDom.Compiler;
using Worm.Core;
namespace Worm
{
    internal abstract class MemberAccessor
    {
    }

    /// <summary>Zwraca lambdę odpowiednio skomponowaną do pobierania i ustawienia wartości pola lub właściwości z obiektu.</summary>
    internal sealed class MemberAccessor<TObj> : MemberAccessor
    {
        /// <summary>
        /// GetValue is null for a property without a getter. SetValue is null for a property
        /// without a setter or for a readonly field, so it must be checked before it is invoked.
        /// </summary>
        public readonly Func<TObj, object> GetValue;
        public readonly Action<TObj, object> SetValue;

        /// <summary>
        /// Any member that is not a property is cast to FieldInfo, so only properties and fields
        /// are accepted; other kinds fail with InvalidCastException.
        /// </summary>
        public MemberAccessor(MemberInfo memeber)
        {
            if (memeber.MemberType == MemberTypes.Property)
            {
                GetValue = CreateGetter((PropertyInfo)memeber);
                SetValue = CreateSetter((PropertyInfo)memeber);
            }
            else
            {
                GetValue = CreateGetter((FieldInfo)memeber);
                SetValue = CreateSetter((FieldInfo)memeber);
            }
        }

        private static Action<TObj, object> CreateSetter([NotNull] PropertyInfo property)
        {
            var type = property.DeclaringType;
            // Passing true includes non-public setters, so a property with a private set still
            // gets a delegate.
            var method = property.GetSetMethod(true);
            if (method == null) return null;
            ParameterExpression t = Expression.Parameter(type, "t");
            var p = Expression.Parameter(typeof(object), "p");
            // Expression.Convert casts or unboxes the object argument to the property type. A
            // value of the wrong type throws InvalidCastException, and null for a value-type
            // property throws NullReferenceException.
            var setter = Expression.Lambda<Action<TObj, object>>(Expression.Call(t, method, Expression.Convert(p, property.PropertyType)), t, p).Compile();
            return setter;
        }

        private static Action<TObj, object> CreateSetter([NotNull] FieldInfo field)
        {
            if (field.IsInitOnly)
                return null;
            ParameterExpression t = Expression.Parameter(field.DeclaringType, "t");
            var p = Expression.Parameter(typeof(object), "p");
            var setter = Expression.Lambda<Action<TObj, object>>(Expression.Assign(Expression.Field(t, field), Expression.Convert(p, field.FieldType)), t, p).Compile();
            return setter;
        }

        private static Func<TObj, object> CreateGetter([NotNull] PropertyInfo property)
        {
            var type = property.DeclaringType;
            var method = property.GetGetMethod(true);
            if (method == null) return null;
            ParameterExpression t = Expression.Parameter(type, "t");
            // Converting to object boxes results of value types.
            var getter = Expression
                .Lambda<Func<TObj, object>>(Expression.Convert(Expression.Call(t, method), typeof(object)), t)
                .Compile();
            return getter;
        }

        private static Func<TObj, object> CreateGetter([NotNull] FieldInfo field)
        {
            ParameterExpression t = Expression.Parameter(field.DeclaringType, "t");
            var getter = Expression
                .Lambda<Func<TObj, object>>(Expression.Convert(Expression.Field(t, field), typeof(object)), t)
                .Compile();
            return getter;
        }
    }
}
