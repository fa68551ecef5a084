/*
 * Reflection helpers read Description and Display attributes from enum fields and object members,
 * falling back to the enum's ToString text for enums. Decimal and double values are rounded to
 * Settings.IssuePrecission.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Logistyka.Web.Extensions
{
    public static class TypeHelper
    {
        public static string GetEnumDescription(Enum value)
        {
            var attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            // Only the first DescriptionAttribute on the field is used.
            return attributes.Length == 0 ? value.ToString() : attributes[0].Description;
        }
        public static string GetEnumDisplayName(Enum value)
        {
            var attributes = (DisplayAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DisplayAttribute), false);
            return attributes.Length == 0 ? value.ToString() : attributes[0].Name;
        }
        /// <summary>
        /// Takes the first member with that name on the runtime type; returns null when it carries
        /// no DisplayAttribute.
        /// </summary>
        public static string GetDisplayName(this object obj, string membername)
        {
            var displayAttribute = Worm.TypeHelper.GetAttribute<DisplayAttribute>(obj.GetType().GetMember(membername).FirstOrDefault());
            return displayAttribute?.Name;
        }
        public static string GetDisplayDescription(this object obj, string membername)
        {
            var displayAttribute = Worm.TypeHelper.GetAttribute<DisplayAttribute>(obj.GetType().GetMember(membername).FirstOrDefault());
            return displayAttribute?.Description;
        }
        /// <summary>
        /// Math.Round defaults to banker's rounding, so with precision 2, 1.005m becomes 1.00 and
        /// 1.015m becomes 1.02.
        /// </summary>
        public static decimal Round(this decimal value)
        {
            return Math.Round(value, Settings.Instance.IssuePrecission);
        }
        public static double Round(this double value)
        {
            return Math.Round(value, Settings.Instance.IssuePrecission);
        }
    }
}
