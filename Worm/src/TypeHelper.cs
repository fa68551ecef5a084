/*
 * Reflection and conversion helpers: type conversion that also handles nullable types, enums (by
 * name or number), Guid, TimeSpan and DBNull; attribute lookup; member types and values read or
 * written by member or by dotted path (public or not); text formatting with member placeholders;
 * and the list of mapped DbObject types of the loaded assemblies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Worm
{
    public static class TypeHelper
    {
        private const BindingFlags MemberFlags =
            BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic |
            BindingFlags.FlattenHierarchy;

        #region Conversion

        /// <summary>
        /// Converts the value to the given type. Null and DBNull give null, or the default of a
        /// non-nullable value type. Strings become enums by name or number. Throws when the value
        /// cannot be converted.
        /// </summary>
        public static object ChangeType(this object value, Type type, IFormatProvider provider = null)
        {
            if (type == null || type == typeof(object))
                return value is DBNull ? null : value;
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null || value is DBNull || (underlying != null && value is string s0 && s0.Length == 0))
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            var target = underlying ?? type;
            provider = provider ?? CultureInfo.CurrentCulture;

            if (target == typeof(string))
                return value is IFormattable formattable ? formattable.ToString(null, provider) : value.ToString();
            if (target.IsEnum)
            {
                if (value is string name)
                    return Enum.Parse(target, name.Trim(), true);
                return Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target), provider));
            }
            if (value is Enum && target != typeof(string))
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), provider);
            if (target == typeof(Guid))
                return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
            if (target == typeof(TimeSpan))
                return value is string span ? TimeSpan.Parse(span, provider) : TimeSpan.FromTicks(Convert.ToInt64(value, provider));
            if (target == typeof(bool) && value is string text)
            {
                text = text.Trim();
                if (text == "1" || text == "0")
                    return text == "1";
            }
            return Convert.ChangeType(value, target, provider);
        }

        public static T ChangeType<T>(this object value, IFormatProvider provider = null)
        {
            return (T)ChangeType(value, typeof(T), provider);
        }

        /// <summary>
        /// As ChangeType, but a value that cannot be converted gives the type's default (null for
        /// reference and nullable types).
        /// </summary>
        public static object ChangeTypeOrDefault(this object value, Type type, IFormatProvider provider = null)
        {
            try
            {
                return ChangeType(value, type, provider);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                return type != null && type.IsValueType && Nullable.GetUnderlyingType(type) == null
                    ? Activator.CreateInstance(type)
                    : null;
            }
        }

        public static T ChangeTypeOrDefault<T>(this object value)
        {
            return (T)ChangeTypeOrDefault(value, typeof(T));
        }

        #endregion

        #region Attributes

        /// <summary>
        /// The first attribute of the type on the member (inherited ones included), or null; a
        /// null member gives null.
        /// </summary>
        public static T GetAttribute<T>(this MemberInfo member) where T : Attribute
        {
            return member == null ? null : (T)Attribute.GetCustomAttribute(member, typeof(T), true);
        }

        public static IEnumerable<T> GetAttributes<T>(this MemberInfo member) where T : Attribute
        {
            return member == null ? Enumerable.Empty<T>() : Attribute.GetCustomAttributes(member, typeof(T), true).Cast<T>();
        }

        #endregion

        #region Members

        public static Type GetMemberType(this MemberInfo member)
        {
            switch (member)
            {
                case PropertyInfo property:
                    return property.PropertyType;
                case FieldInfo field:
                    return field.FieldType;
                case MethodInfo method:
                    return method.ReturnType;
                case EventInfo @event:
                    return @event.EventHandlerType;
                case Type type:
                    return type;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads a property (with the index arguments, if any) or a field; for a static member obj
        /// may be anything.
        /// </summary>
        public static object GetMemberValue(object obj, MemberInfo member, object[] index = null)
        {
            switch (member)
            {
                case PropertyInfo property:
                    return property.GetValue(obj, index);
                case FieldInfo field:
                    return field.GetValue(obj);
                default:
                    throw new ArgumentException("Member must be a property or a field: " + member, nameof(member));
            }
        }

        /// <summary>
        /// Reads a dotted member path such as "WorkOrder.Number"; a null link on the way gives null.
        /// </summary>
        public static object GetMemberValue(this object obj, string path)
        {
            if (string.IsNullOrEmpty(path))
                return obj;
            foreach (var name in path.Split('.'))
            {
                if (obj == null)
                    return null;
                var member = FindMember(obj.GetType(), name);
                if (member == null)
                    throw new MissingMemberException(obj.GetType().FullName, name);
                obj = GetMemberValue(obj, member);
            }
            return obj;
        }

        /// <summary>
        /// Writes the member at the end of a dotted path, converting the value to its type.
        /// </summary>
        public static void SetMemberValue(object obj, string path, object value)
        {
            var dot = path.LastIndexOf('.');
            if (dot >= 0)
            {
                obj = GetMemberValue(obj, path.Substring(0, dot));
                path = path.Substring(dot + 1);
            }
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            var member = FindMember(obj.GetType(), path);
            switch (member)
            {
                case PropertyInfo property:
                    property.SetValue(obj, ChangeType(value, property.PropertyType), null);
                    break;
                case FieldInfo field:
                    field.SetValue(obj, ChangeType(value, field.FieldType));
                    break;
                default:
                    throw new MissingMemberException(obj.GetType().FullName, path);
            }
        }

        /// <summary>
        /// Finds the member at the end of a dotted path of properties and fields, or null. When
        /// members is given, every member on the way is added to it.
        /// </summary>
        public static MemberInfo GetMemberByPath(this Type type, string path, ICollection<MemberInfo> members = null)
        {
            MemberInfo member = null;
            foreach (var name in path.Split('.'))
            {
                if (type == null)
                    return null;
                member = FindMember(type, name);
                if (member == null)
                    return null;
                members?.Add(member);
                type = GetMemberType(member);
            }
            return member;
        }

        /// <summary>
        /// The members of an interface together with those of the interfaces it extends.
        /// </summary>
        public static IEnumerable<MemberInfo> GetInterfaceMemebers(Type type)
        {
            return new[] { type }.Concat(type.GetInterfaces()).SelectMany(i => i.GetMembers());
        }

        private static MemberInfo FindMember(Type type, string name)
        {
            // A public member wins over a non-public one; a property over a field. The type's own
            // search gives its inherited members as reflected from it; base classes are searched
            // too, since private members of a base are not inherited by reflection.
            for (var t = type; t != null; t = t.BaseType)
            {
                var members = t.GetMember(name, MemberTypes.Property | MemberTypes.Field, t == type ? MemberFlags : MemberFlags | BindingFlags.DeclaredOnly);
                var found = members.OfType<PropertyInfo>().FirstOrDefault(p => p.GetIndexParameters().Length == 0)
                            ?? (MemberInfo)members.OfType<FieldInfo>().FirstOrDefault();
                if (found != null)
                    return found;
            }
            return type.IsInterface ? GetInterfaceMemebers(type).FirstOrDefault(m => m.Name == name && (m is PropertyInfo || m is FieldInfo)) : null;
        }

        /// <summary>
        /// Fills the placeholders of a format with member values of the object: "{Path}" or
        /// "{Path:format}", e.g. "{WorkOrder.Number}/{Date:yyyy}"; "{{" and "}}" stand for braces.
        /// </summary>
        public static string Format(object obj, string format)
        {
            if (string.IsNullOrEmpty(format))
                return format;
            var sb = new StringBuilder();
            for (var i = 0; i < format.Length; i++)
            {
                var c = format[i];
                if ((c == '{' || c == '}') && i + 1 < format.Length && format[i + 1] == c)
                {
                    sb.Append(c);
                    i++;
                    continue;
                }
                var end = c == '{' ? format.IndexOf('}', i + 1) : -1;
                if (end < 0)
                {
                    sb.Append(c);
                    continue;
                }
                var placeholder = format.Substring(i + 1, end - i - 1);
                var colon = placeholder.IndexOf(':');
                var path = colon < 0 ? placeholder : placeholder.Substring(0, colon);
                var value = GetMemberValue(obj, path.Trim());
                sb.Append(colon >= 0 && value is IFormattable formattable
                    ? formattable.ToString(placeholder.Substring(colon + 1), CultureInfo.CurrentCulture)
                    : Convert.ToString(value, CultureInfo.CurrentCulture));
                i = end;
            }
            return sb.ToString();
        }

        #endregion

        #region Types

        public static bool IsDbObject(Type type)
        {
            return type != null && typeof(DbObject).IsAssignableFrom(type);
        }

        public static bool IsAnonymous(Type type)
        {
            return type.IsGenericType && type.Name.Contains("AnonymousType") &&
                   (type.Name.StartsWith("<>") || type.Name.StartsWith("VB$")) &&
                   Attribute.IsDefined(type, typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false);
        }

        /// <summary>
        /// The types that own a table: concrete classes T deriving from DbObject&lt;T&gt;. A subclass
        /// of such a class shares its table and is left out. Without types, all loaded assemblies
        /// are searched.
        /// </summary>
        public static IEnumerable<Type> GetAllDbObjectTypes(IEnumerable<Type> types = null)
        {
            return (types ?? GetLoadedTypes()).Where(t =>
                t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && IsTableOwner(t));
        }

        private static bool IsTableOwner(Type type)
        {
            for (var t = type.BaseType; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(DbObject<>))
                    return t.GetGenericArguments()[0] == type;
            }
            return false;
        }

        internal static IEnumerable<Type> GetLoadedTypes()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                    continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types)
                    yield return type;
            }
        }

        #endregion

        public static bool IsBetween<T>(T value, T from, T to) where T : IComparable<T>
        {
            return value.CompareTo(from) >= 0 && value.CompareTo(to) <= 0;
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
