/*
 * Stores a TimeSpan as its tick count and restores it from that count; one tick is 100
 * nanoseconds, so one second maps to 10000000.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Worm
{
    public sealed class TimeSpanToLongConverter : ValueConverter
    {
        public static readonly TimeSpanToLongConverter Instance = new TimeSpanToLongConverter();
        public override object ConvertFrom(object value)
        {
            if (value == null) return null;
            return ((TimeSpan)value).Ticks;
        }

        public override object ConvertTo(object value)
        {
            if (value == null) return null;
            // The unboxing cast needs a boxed long; a boxed int throws InvalidCastException.
            return TimeSpan.FromTicks((long)value);
        }
    }
}
