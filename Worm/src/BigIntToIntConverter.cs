/*
 * Passes values through unchanged in one direction and narrows them to int in the other.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Worm
{
    public sealed class BigIntToIntConverter : ValueConverter
    {
        public static readonly BigIntToIntConverter Instance = new BigIntToIntConverter();
        public override object ConvertFrom(object value)
        {
            return value;
        }

        public override object ConvertTo(object value)
        {
            if (value == null) return null;
            if (value is int)
                return value;
            // Convert.ChangeType throws OverflowException for values outside the int range, such
            // as a long of 3000000000.
            return Convert.ChangeType(value, TypeCode.Int32);
        }
    }
}
