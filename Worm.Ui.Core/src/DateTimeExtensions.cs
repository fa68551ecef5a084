/*
 * Calendar helpers used by DateParser to find day, week, month and year boundaries; weeks start on
 * Monday, and range ends are expressed as the last millisecond of a day through EndOfDay.
 */
using System;

namespace Worm.Ui.Core
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Unlike NextDay, keeps the time of day.
        /// </summary>
        public static DateTime PrevDay(this DateTime dateTime)
        {
            return dateTime.AddDays(-1);
        }
        public static DateTime NextDay(this DateTime dateTime)
        {
            return dateTime.Date.AddDays(1);
        }
        public static DateTime LastWeek(this DateTime dateTime)
        {
            return dateTime.Date.AddDays(-7).FirstDayOfWeek();
        }
        public static DateTime NextWeek(this DateTime dateTime)
        {
            return dateTime.Date.AddDays(7).FirstDayOfWeek();
        }
        public static DateTime FirstDayOfWeek(this DateTime dateTime)
        {
            // Days since Monday: Sunday gives 0 - 1 = -1, which wraps to 6, so a Sunday belongs to
            // the week that began six days earlier.
            int diff = (int)dateTime.DayOfWeek - (int)DayOfWeek.Monday;
            if (diff < 0)
                diff += 7;
            return dateTime.AddDays(-1 * diff).Date;
        }
        public static DateTime LastDayOfWeek(this DateTime dateTime)
        {
            // Already returns Sunday at 23:59:59.999, so a further EndOfDay leaves the value
            // unchanged.
            return dateTime.Date.FirstDayOfWeek().AddDays(6).EndOfDay();
        }
        public static DateTime LastMonth(this DateTime dateTime)
        {
            return dateTime.Date.AddMonths(-1).FirstDayOfMonth();
        }
        public static DateTime NextMonth(this DateTime dateTime)
        {
            return dateTime.Date.AddMonths(1).FirstDayOfMonth();
        }
        public static DateTime LastYear(this DateTime dateTime)
        {
            return dateTime.Date.AddYears(-1).FirstDayOfYear();
        }
        public static DateTime NextYear(this DateTime dateTime)
        {
            return dateTime.Date.AddYears(1).FirstDayOfYear();
        }
        public static DateTime FirstDayOfMonth(this DateTime dateTime)
        {
            // Built from year and month only, so the time is dropped and Kind becomes Unspecified.
            return new DateTime(dateTime.Year, dateTime.Month, 1);
        }
        public static DateTime LastDayOfMonth(this DateTime dateTime)
        {
            // Returns midnight of the last day; callers append EndOfDay for an inclusive end.
            return new DateTime(dateTime.Year, dateTime.Month, DateTime.DaysInMonth(dateTime.Year, dateTime.Month));
        }
        public static DateTime FirstDayOfYear(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, 1, 1);
        }
        public static DateTime LastDayOfYear(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, 12, 31);
        }

        public static DateTime EndOfDay(this DateTime dateTime)
        {
            // One millisecond before the next midnight, e.g. any time on a day becomes
            // 23:59:59.999 of that day.
            return dateTime.Date.AddDays(1).AddMilliseconds(-1);
        }
        
        /// <summary>
        /// Null passes through; otherwise every unit below a second is dropped and Kind is kept.
        /// </summary>
        public static DateTime? TrimMilliseconds(this DateTime? dt)
        {
            if (dt == null)
                return dt;

            return new DateTime(
                dt.Value.Year, dt.Value.Month, dt.Value.Day,
                dt.Value.Hour, dt.Value.Minute, dt.Value.Second, 0, dt.Value.Kind);
        }
    }
}
