/*
 * Shared helpers: enum flags without the zero member, DateTime truncation to the minute or second,
 * a database clock reading truncated per the configured precision, comma-separated conversion
 * between ints and strings, and resolving a member path's type, either by property reflection or,
 * for feature bindings, through a feature definition lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Worm;
using Worm.Features;
using Worm.Ui.Core;

namespace Logistyka.Web.Extensions
{
	public static class CommonExtensions {
		/// <summary>
		/// UiHelper.GetFlags as an extension, without the zero member (None) that HasFlag always matches.
		/// </summary>
		public static IEnumerable<Enum> GetFlags(this Enum input) {
			return UiHelper.GetFlags(input).Where(f => Convert.ToInt64(f) != 0);
		}

		/// <summary>
		/// Subtracts the ticks past the last whole minute, so 10:15:42.5 becomes 10:15:00.
		/// </summary>
		public static DateTime TruncateToMinutes(this DateTime dateTime) {
			return dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerMinute));
		}

		public static DateTime TruncateToSeconds(this DateTime dateTime) {
			return dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerSecond));
		}

		/// <summary>
		/// RcpTimePrecision 0 gives minute precision and any other value second precision; the time
		/// comes from Factory.DbNow.
		/// </summary>
		public static DateTime GetDbNow() {
			return (Settings.Instance.RcpTimePrecision == 0)
				? Factory.DbNow.TruncateToMinutes()
				: Factory.DbNow.TruncateToSeconds();
		}

		public static string ToCsv(this IEnumerable<int> ints) {
			return string.Join(",", ints);
		}

		/// <summary>
		/// Null or empty gives an empty sequence; parsing is lazy, so a malformed part such as in
		/// "1,,2" throws only when enumerated.
		/// </summary>
		public static IEnumerable<int> ToInts(this string csv) {
			return string.IsNullOrEmpty(csv) ? Enumerable.Empty<int>() : csv.Split(',').Select(int.Parse);
		}

		/// <summary>
		/// Non-feature paths yield null when the resolved member is not a property.
		/// </summary>
		public static Type GetMemeberType(this Type objectType, string memeberPath) {
			return !UiHelper.IsFeatureBinding(memeberPath)
				? (Worm.TypeHelper.GetMemberByPath(objectType, memeberPath, null) as PropertyInfo)?.PropertyType
				: GetFeatureTypeByName(memeberPath, objectType);
		}

		/// <summary>
		/// Needs a FeatureDef whose Shortcut equals the parsed binding index and whose ObjectType
		/// is exactly objType; otherwise null.
		/// </summary>
		public static Type GetFeatureTypeByName(string binding, Type objType) {
			var index = UiHelper.GetFeatureBindingIndex(binding);
			var featureDef = DbObject<FeatureDef>.Get(fd => fd.Shortcut == index && fd.ObjectType == objType);
			return (featureDef != null) ? featureDef.ValueType : null;
		}
	}
}
