/*
 * Turns period text into DatePeriod ranges; each argument is either a date string or a DateQuant
 * name, matched ignoring case by ToDateQuant. GetDatePeriod(string[]) sorts each of at most two
 * arguments into a quant or a parsed date, then picks one of several combinations. Fixed quants
 * such as Today or LastMonth resolve through GetDatePeriod(DateQuant) or GetPeriodPartDate.
 * Relative lengths (Day, Week, Month, Quarter, Year) shift the other argument's date back or
 * forward. Display helpers convert between enum names and the labels in DateQuantNames, passing
 * unknown text through unchanged so that mixed date and quant strings survive conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Worm.Ui.Core
{
    public static class DateParser
    {
        /// <summary>
        /// Display labels for each quant; DateQuant.Empty has no entry, so lookups for unknown text
        /// fall through to the pass-through paths below.
        /// </summary>
        public static readonly Dictionary<DateQuant, string> DateQuantNames = new Dictionary<DateQuant, string>
        {
            {DateQuant.Yestarday, "Wczoraj"},
            {DateQuant.Today, "Dzisiaj"},
            {DateQuant.Tomorrow, "Jutro"},
            {DateQuant.LastWeek, "Poprzedni tydzień"},
            {DateQuant.ThisWeek, "Ten tydzień"},
            {DateQuant.NextWeek, "Następny tydzień"},
            {DateQuant.LastMonth, "Poprzedni miesiąc"},
            {DateQuant.ThisMonth, "Ten miesiąc"},
            {DateQuant.NextMonth, "Następny miesiąc"},
            {DateQuant.LastYear, "Poprzedni rok"},
            {DateQuant.ThisYear, "Ten rok"},
            {DateQuant.NextYear, "Następny rok"},
            {DateQuant.Now, "Teraz"},
            {DateQuant.Day, "Dzień"},
            {DateQuant.Week, "Tydzień"},
            {DateQuant.Month, "Miesiąc"},
            {DateQuant.Quarter, "Kwartał"},
            {DateQuant.Year, "Rok"},
        };

        /// <summary>
        /// The first argument fills dateFromQuant/dateFrom and the second fills dateToQuant/dateTo;
        /// any further arguments are ignored. Returns null for an empty array, for an argument that
        /// is neither a quant nor a parsable date, and for two relative lengths together.
        /// </summary>
        public static DatePeriod GetDatePeriod(string[] arguments)
        {
            string to = arguments.FirstOrDefault();

            if (to == null)
            {
                return null;
            }

            string from = arguments.Skip(1).FirstOrDefault();
            DateQuant dateFromQuant = ToDateQuant(to);
            DateQuant dateToQuant = ToDateQuant(from);
            DateTime dateFrom = default(DateTime);
            DateTime dateTo = default(DateTime);

            // A first argument that is not a quant must parse as a date.
            if ((dateFromQuant == DateQuant.Empty) && !DateTime.TryParse(to, out dateFrom))
            {
                return null;
            }
            // The second argument must parse as a date unless it is a quant, or it is absent while
            // the first is a quant; so a lone date yields null, because TryParse of null fails.
            if ((dateToQuant == DateQuant.Empty) && (from != null || dateFromQuant == DateQuant.Empty) && !DateTime.TryParse(from, out dateTo))
            {
                return null;
            }

            // Two dates: the end is pushed to the last millisecond of its day, so passing the same
            // date D twice covers all of D.
            if ((dateFromQuant == DateQuant.Empty) && (dateToQuant == DateQuant.Empty))
            {
                return new DatePeriod(dateFrom, dateTo.EndOfDay());
            }

            // A lone quant uses the fixed ranges; a lone relative length such as Week reaches the
            // default case there and returns null.
            if ((dateFromQuant != DateQuant.Empty) && (from == null))
            {
                return GetDatePeriod(dateFromQuant);
            }

            // Date then quant: the quant is applied forward from the date, e.g. D and Week gives D
            // to the end of D+6 days, while a fixed quant ignores the date and yields the start of
            // its own range. Now keeps the current time instead of rounding to the end of the day.
            if ((dateFromQuant == DateQuant.Empty) && (dateToQuant != DateQuant.Empty))
            {
                if (dateToQuant == DateQuant.Now)
                    return new DatePeriod(dateFrom, GetPeriodPartDate(dateFrom, dateToQuant, false));
                else
                    return new DatePeriod(dateFrom, GetPeriodPartDate(dateFrom, dateToQuant, false).EndOfDay());
            }

            // Quant then date: the quant is applied backward from the date, e.g. Month and D runs
            // from D minus one calendar month, time of day kept, to the end of D.
            if ((dateFromQuant != DateQuant.Empty) && (dateToQuant == DateQuant.Empty))
            {
                return new DatePeriod(GetPeriodPartDate(dateTo, dateFromQuant), dateTo.EndOfDay());
            }

            if ((dateFromQuant != DateQuant.Empty) && (dateToQuant != DateQuant.Empty))
            {
                // Relative lengths need a fixed anchor, so two of them have nothing to measure
                // from.
                var isFromPeriod = IsPeriod(dateFromQuant);
                var isToPeriod = IsPeriod(dateToQuant);

                if (isFromPeriod && isToPeriod)
                    return null;

                // Length then fixed quant: the anchor is the start of the second quant's range,
                // e.g. Week and Today gives today minus 6 days to the end of today; with Now the
                // end is the exact current time, and a Week or Month start keeps that time too.
                if (isFromPeriod)
                {
                    dateTo = GetPeriodPartDate(dateToQuant);
                    if (dateToQuant == DateQuant.Now)
                        return new DatePeriod(GetPeriodPartDate(dateTo, dateFromQuant), dateTo);
                    else
                        return new DatePeriod(GetPeriodPartDate(dateTo, dateFromQuant), dateTo.EndOfDay());
                }

                // Fixed quant then length: starts at the first quant's range start and extends
                // forward, e.g. LastMonth and Week ends at the end of the sixth day after the
                // first day of last month.
                if (isToPeriod)
                {
                    dateFrom = GetPeriodPartDate(dateFromQuant);
                    return new DatePeriod(dateFrom, GetPeriodPartDate(dateFrom, dateToQuant, false).EndOfDay());
                }

                // Two fixed quants: from the start of the first quant's range to the start of the
                // second's, e.g. ThisYear and NextWeek ends at the end of next week's Monday, not
                // of next week's Sunday.
                if (dateToQuant == DateQuant.Now)
                    return new DatePeriod(GetPeriodPartDate(dateFromQuant), GetPeriodPartDate(dateToQuant));
                else
                    return new DatePeriod(GetPeriodPartDate(dateFromQuant), GetPeriodPartDate(dateToQuant).EndOfDay());
            }

            return null;
        }

        /// <summary>
        /// True for quants that describe a length to add or subtract rather than a fixed range
        /// relative to today.
        /// </summary>
        private static bool IsPeriod(DateQuant quant)
        {
            return quant == DateQuant.Day
                || quant == DateQuant.Week
                || quant == DateQuant.Month
                || quant == DateQuant.Quarter
                || quant == DateQuant.Year;
        }

        /// <summary>
        /// Compares against enum member names ignoring case; null, empty or unmatched text gives
        /// DateQuant.Empty, which callers read as "not a quant".
        /// </summary>
        public static DateQuant ToDateQuant(string quantText)
        {
            return string.IsNullOrEmpty(quantText) ?
                DateQuant.Empty :
                Enum.GetValues(typeof (DateQuant)).Cast<DateQuant>().Where(
                    q => string.Equals(q.ToString(), quantText, StringComparison.InvariantCultureIgnoreCase)).DefaultIfEmpty(DateQuant.Empty).First();
        }

        /// <summary>
        /// Reverse lookup by display label, ignoring case; the first matching entry wins, and no
        /// match gives Empty.
        /// </summary>
        public static DateQuant ParseDateQuantDisplay(string quantDisplay)
        {
            foreach (var keyValuePair in DateQuantNames.Where(quant => string.Equals(quant.Value, quantDisplay, StringComparison.InvariantCultureIgnoreCase)))
            {
                return keyValuePair.Key;
            }
            return DateQuant.Empty;
        }

        /// <summary>
        /// Unknown keys, date strings included, come back unchanged rather than raising an error.
        /// </summary>
        public static string DateQuantKeyToDisplay(string quantKey)
        {
            var dateQuant = ToDateQuant(quantKey);
            string quantDisplay;
            if (!DateQuantNames.TryGetValue(dateQuant, out quantDisplay))
            {
                return quantKey;
            }
            return quantDisplay;
        }

        /// <summary>
        /// Text that matches no label is returned as given, so date arguments pass through; a match
        /// comes back as the enum member name that ToDateQuant accepts.
        /// </summary>
        public static string DateQuantDisplayToKey(string quantDisplay)
        {
            var dateQuant = ParseDateQuantDisplay(quantDisplay);
            return dateQuant == DateQuant.Empty ? quantDisplay : dateQuant.ToString();
        }

        public static string[] DateQuantDisplaysToKeys(IEnumerable<string> quantDisplays)
        {
            return quantDisplays.Select(DateQuantDisplayToKey).ToArray();
        }

        /// <summary>
        /// Empty pieces are dropped, so text with nothing before the separator yields one element,
        /// which GetDatePeriod then reads as a lone first argument.
        /// </summary>
        public static string[] SplitPeriodDates(string datePeriodText)
        {
            return datePeriodText.Split(new[] { DatePeriod.Separator }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Fixed ranges relative to DateTime.Today, each ending on the last millisecond of its
        /// final day; relative lengths and Empty return null.
        /// </summary>
        public static DatePeriod GetDatePeriod(DateQuant dateQuant)
        {
            var today = DateTime.Today;
            switch (dateQuant)
            {
                case DateQuant.Now:
                    return new DatePeriod(DateTime.Now, DateTime.Now);
                case DateQuant.Yestarday:
                    return new DatePeriod(today.PrevDay(), today.AddMilliseconds(-1));
                case DateQuant.Today:
                    return new DatePeriod(today, today.NextDay().AddMilliseconds(-1));
                case DateQuant.Tomorrow:
                    return new DatePeriod(today.NextDay(), today.AddDays(2).AddMilliseconds(-1));
                case DateQuant.LastWeek:
                    return new DatePeriod(today.LastWeek(), today.LastWeek().LastDayOfWeek().EndOfDay());
                case DateQuant.ThisWeek:
                    return new DatePeriod(today.FirstDayOfWeek(), today.LastDayOfWeek().EndOfDay());
                case DateQuant.NextWeek:
                    return new DatePeriod(today.NextWeek(), today.NextWeek().LastDayOfWeek().EndOfDay());
                case DateQuant.LastMonth:
                    return new DatePeriod(today.LastMonth(), today.LastMonth().LastDayOfMonth().EndOfDay());
                case DateQuant.ThisMonth:
                    return new DatePeriod(today.FirstDayOfMonth(), today.LastDayOfMonth().EndOfDay());
                case DateQuant.NextMonth:
                    return new DatePeriod(today.NextMonth(), today.NextMonth().LastDayOfMonth().EndOfDay());
                case DateQuant.LastYear:
                    return new DatePeriod(today.LastYear(), today.LastYear().LastDayOfYear().EndOfDay());
                case DateQuant.ThisYear:
                    return new DatePeriod(today.FirstDayOfYear(), today.LastDayOfYear().EndOfDay());
                case DateQuant.NextYear:
                    return new DatePeriod(today.NextYear(), today.NextYear().LastDayOfYear().EndOfDay());
                default:
                    return null;
            }
        }

        /// <summary>
        /// Forward-shifting variant anchored at today, for cases where no explicit date exists.
        /// </summary>
        private static DateTime GetPeriodPartDate(DateQuant quant)
        {
            return GetPeriodPartDate(DateTime.Today, quant, false);
        }

        /// <summary>
        /// Backward-shifting variant, used when the quant comes before a date.
        /// </summary>
        private static DateTime GetPeriodPartDate(DateTime date, DateQuant quant)
        {
            return GetPeriodPartDate(date, quant, true);
        }

        /// <summary>
        /// Fixed quants ignore date and return the start of their range, and Now returns the
        /// current instant. Relative lengths shift date by one unit in the direction set by past;
        /// Day returns the date's midnight either way. Week moves 6 days so that, with EndOfDay on
        /// the far end, the span covers 7 calendar days. Month, Quarter and Year use calendar
        /// arithmetic, which clamps the day: the 31st moved back one month into a 30-day month
        /// lands on the 30th. Empty returns date unchanged.
        /// </summary>
        private static DateTime GetPeriodPartDate(DateTime date, DateQuant quant, bool past)
        {
            var today = DateTime.Today;
            switch (quant)
            {
                case DateQuant.Now:
                    return DateTime.Now;
                case DateQuant.Yestarday:
                    return today.PrevDay();
                case DateQuant.Today:
                    return today;
                case DateQuant.Tomorrow:
                    return today.NextDay();
                case DateQuant.LastWeek:
                    return today.LastWeek();
                case DateQuant.ThisWeek:
                    return today.FirstDayOfWeek();
                case DateQuant.NextWeek:
                    return today.NextWeek();
                case DateQuant.LastMonth:
                    return today.LastMonth();
                case DateQuant.ThisMonth:
                    return today.FirstDayOfMonth();
                case DateQuant.NextMonth:
                    return today.NextMonth();
                case DateQuant.LastYear:
                    return today.LastYear();
                case DateQuant.ThisYear:
                    return today.FirstDayOfYear();
                case DateQuant.NextYear:
                    return today.NextYear();
                case DateQuant.Day:
                    return date.Date;
                case DateQuant.Week:
                    return date.AddDays(past ? -6 : 6);
                case DateQuant.Month:
                    return date.AddMonths(past ? -1 : 1);
                case DateQuant.Quarter:
                    return date.AddMonths(past ? -3 : 3);
                case DateQuant.Year:
                    return date.AddYears(past ? -1 : 1);
                default:
                    return date;
            }
        }
    }
}
