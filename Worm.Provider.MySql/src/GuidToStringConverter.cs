/*
 * Converts a Guid, or null, to its string form in ConvertFrom; ConvertTo parses a string back into
 * a Guid and passes Guids through unchanged.
 */
using System;

namespace Worm.Provider
{
	public sealed class GuidToStringConverter : ValueConverter
	{
		public static readonly GuidToStringConverter Instance = new GuidToStringConverter();

		public override object ConvertFrom(object value)
		{
			var guid = (Guid?)value;
			return guid?.ToString();
		}

		public override object ConvertTo(object value)
		{
			if (value is Guid)
				return value;
			return value == null ? null : new Guid((string)value);
		}
	}
}
