/*
 * Holds the unit lengths used to split an hour count, and the Polish noun forms chosen for a
 * number. Week, month and year lengths are multiplied out on every read from the day length and
 * days per week, using a fixed four weeks per month and twelve months per year.
 */
namespace Worm
{
    public sealed class TimeParams
    {
        public static readonly TimeParams General = new TimeParams();
        /// <summary>
        /// Working has 8-hour days and 5-day weeks, so a week is 40 hours, a month 160 and a year
        /// 1920; General gives 168, 672 and 8064.
        /// </summary>
        public static readonly TimeParams Working = new TimeParams { HoursPerDay = 8, DaysPerWeek = 5 };

        public int HoursPerDay { get; private set; } = 24;
        public int DaysPerWeek { get; private set; } = 7;
        public int WeeksPerMonth { get; } = 4;
        public int MonthsPerYear { get; } = 12;
        public int HoursPerWeek => HoursPerDay * DaysPerWeek;
        public int HoursPerMonth => HoursPerWeek * WeeksPerMonth;
        public int HoursPerYear => HoursPerMonth * MonthsPerYear;
    }

    public sealed class NumeralTip
    {
        /// <summary>
        /// The short constructor reuses more as the Fractional text.
        /// </summary>
        public NumeralTip(string one, string twoTofour, string more)
          : this(more, one, twoTofour, more)
        {
        }

        public NumeralTip(string fractional, string one, string twoTofour, string more)
        {
            Fractional = fractional;
            One = one;
            TwoTofour = twoTofour;
            More = more;
        }

        public string Fractional { get; }
        /// <summary>1</summary>
        public string One { get; }
        /// <summary>2,3,4</summary>
        public string TwoTofour { get; }
        /// <summary>5, 0.5, 0, 50, 100, 800</summary>
        public string More { get; }
        /// <summary>Ilość i odpowiednia podpowiedź do jej liczby mnogiej lub pojedyńczej.</summary>
        public string GetValue(double number, bool zeroAsEmpty = false)
        {
            return HumanReadable.WithTip(number, this, zeroAsEmpty);
        }
        public string GetTip(double number, bool zeroAsEmpty = false)
        {
            return HumanReadable.Tip(number, this, zeroAsEmpty);
        }
    }
}
