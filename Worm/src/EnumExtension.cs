/*
 * Reads enum metadata through reflection: a member's DescriptionAttribute text, falling back to
 * its name, a full list of value and description pairs, and values listed in the order they are
 * declared in source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Worm
{
    public static class EnumExtension
    {
        public static string GetDescription(this Enum value)
        {
            var attribute = value.GetAttribute<DescriptionAttribute>();
            // A member without a DescriptionAttribute falls back to its name.
            return attribute != null ? attribute.Description : value.ToString();
        }

        public static IEnumerable<KeyValuePair<Enum, string>> GetDescriptions(this Type type)
        {
            if (!type.IsEnum)
                throw new InvalidEnumArgumentException();

            foreach (var value in Enum.GetValues(type))
            {
                yield return new KeyValuePair<Enum, string>((Enum) value, GetDescription((Enum) value));
            }
        }

        /// <summary>
        /// Finds the declared field for the value's name and returns its single attribute of the
        /// requested type, or null if there is none.
        /// </summary>
        public static TAttribute GetAttribute<TAttribute>(this Enum value) where TAttribute : Attribute
        {
            var type = value.GetType();
            var name = Enum.GetName(type, value);
            if (name == null)
                return null;
            return type.GetField(name)
                .GetCustomAttributes(false)
                .OfType<TAttribute>()
                .SingleOrDefault();
        }

        public static IEnumerable<T> GetValuesDeclOrder<T>() where T : Enum
        {
            return GetValuesDeclOrder(typeof(T)).Cast<T>();
        }

        /// <summary>
        /// An enum's static fields are its members. Sorting them by MetadataToken follows
        /// declaration order, whereas Enum.GetValues sorts by numeric value.
        /// </summary>
        public static IEnumerable<Enum> GetValuesDeclOrder(Type type)
        {
            if (!type.IsEnum)
                throw new InvalidEnumArgumentException();
            return type.GetFields()
                .Where(f => f.IsStatic)
                .OrderBy(f => f.MetadataToken)
                .Select(f => f.GetValue(null))
                .Cast<Enum>();
        }
    }
}
