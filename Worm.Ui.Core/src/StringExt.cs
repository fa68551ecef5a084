/*
 * Null or empty text gives null; anything else goes through Convert.ChangeType, which throws on
 * unconvertible text.
 */
using System;

namespace Worm.Ui.Core
{
    public static class StringExt
    {
        public static T? GetValueOrNull<T>(this string valueAsString) where T : struct
        {
            if (string.IsNullOrEmpty(valueAsString))
                return null;
            return (T)Convert.ChangeType(valueAsString, typeof(T));
        }
    }
}
