/*
 * Turns numbers into readable Polish text: hour counts become calendar phrases, byte counts get a
 * binary unit, elapsed time becomes a "… temu" phrase, and doubles can be rounded up to a step.
 * Every phrase goes through Tip, which picks one of the four noun forms a NumeralTip holds, and
 * WithTip, which puts the number in front of that form. TimeText splits the hours by the unit
 * lengths of a TimeParams and joins the non-empty parts with AppendPart.
 */
using System;
using System.Linq;
using System.Text;

namespace Worm
{
    public static class HumanReadable
    {
        /// <summary>
        /// Zakresla wartość do quantizeru. Domyślnie jest 0.25 i tak liczby 1.3 i 1.45 będą oba zaokrąglone do 1.5.
        /// </summary>
        public static double RoundUp(this double value, double quantizer = 0.25d)
        {
            // Adding a whole step and then dropping the remainder rounds up, and the tiny
            // subtraction keeps exact multiples in place. With 0.25, 1.3 becomes 1.549999, the
            // remainder is 0.049999 and the result is 1.5. An input of 1.5 becomes 1.749999, the
            // remainder is 0.249999 and the result is 1.5 again. A quantizer of 0 makes the
            // remainder NaN.
            double value2 = value + quantizer - 0.000001d;
            double remainder = value2 % quantizer;

            return value2 - remainder;
        }
        public static double Days(this double hours, TimeParams param) => hours / param.HoursPerDay;

        /// <summary>
        /// Wyraża dowolną ilość godzin w postaci czytelnego tekstu. Pokazuje tylko tyle najbardziej znaczących części,
        /// ile wskazuje parametr round, np. 1 rok 3 miesiące.
        /// </summary>
        public static string TimeText(this double hours, TimeParams param, int round = 2, bool zeroAsEmpty = true)
        {
            var sb = new StringBuilder();
            // Each unit is the truncated quotient, and the remainder passes down to the next unit.
            // With General a year is 8064 hours and a month 672, so 10000 hours gives 1 year with
            // 1936 left over, then 2 months. With round = 2 the text is "1 rok 2 miesiące".
            var years = (int)(hours / param.HoursPerYear);
            hours -= years * param.HoursPerYear;
            sb.AppendPart(WithTip(years, YearTips, zeroAsEmpty));

            // A zero unit short-circuits before --round is reached, so round counts only non-zero
            // parts. Zero parts print nothing when zeroAsEmpty is true, and text such as "0 lat"
            // otherwise.
            if (years <= 0 || --round > 0)
            {
                var months = (int)(hours / param.HoursPerMonth);
                hours -= months * param.HoursPerMonth;
                sb.AppendPart(WithTip(months, MonthTips, zeroAsEmpty));

                if (months <= 0 || --round > 0)
                {
                    var weeks = (int)(hours / param.HoursPerWeek);
                    hours -= weeks * param.HoursPerWeek;
                    sb.AppendPart(WithTip(weeks, WeekTips, zeroAsEmpty));
                    if (weeks <= 0 || --round > 0)
                    {
                        var days = (int)(hours / param.HoursPerDay);
                        hours -= days * param.HoursPerDay;
                        sb.AppendPart(WithTip(days, DayTips, zeroAsEmpty));

                        if (days <= 0 || --round > 0)
                        {
                            // The leftover hours may be fractional; Tip then picks the Fractional
                            // form, and the number is printed with the current culture's
                            // separator.
                            sb.AppendPart(WithTip(hours, HourTips, zeroAsEmpty));
                        }
                    }
                }
            }
            return sb.ToString();
        }

        private static void AppendPart(this StringBuilder sb, string part)
        {
            if (part.Length > 0)
            {
                if (sb.Length > 0)
                {
                    sb.Append(' ');
                }
                sb.Append(part);
            }
        }

        /// <summary>
        /// Noun forms in NumeralTip order: after a fraction, for 1, for 2 to 4, and for all other
        /// numbers.
        /// </summary>
        public static readonly NumeralTip YearTips = new NumeralTip("roku", "rok", "lata", "lat");
        public static readonly NumeralTip MonthTips = new NumeralTip("miesiąca", "miesiąc", "miesiące", "miesięcy");
        public static readonly NumeralTip WeekTips = new NumeralTip("tygodnia", "tydzień", "tygodnie", "tygodni");
        public static readonly NumeralTip DayTips = new NumeralTip("dnia", "dzień", "dni", "dni");
        public static readonly NumeralTip HourTips = new NumeralTip("godziny", "godzina", "godziny", "godzin");
        public static readonly NumeralTip MinuteTips = new NumeralTip("minuty", "minuta", "minuty", "minut");
        public static readonly NumeralTip SecondTips = new NumeralTip("sekundy", "sekunda", "sekundy", "sekund");

        /// <summary>
        /// Jeżeli ilość nie ma części ułamkowej to zamienia ją na podpowiedź w stosownej liczbie mnogiej lub pojedyńczej.
        /// W innym przypadku zwraca podpowiedź dla liczby ułamkowej.
        /// </summary>
        public static string Tip(this int number, NumeralTip tip, bool zeroAsEmpty = false)
        {
            return Tip((double)number, tip, zeroAsEmpty);
        }

        /// <summary>
        /// Jeżeli ilość nie ma części ułamkowej to zamienia ją na podpowiedź w stosownej liczbie mnogiej lub pojedyńczej.
        /// W innym przypadku zwraca podpowiedź dla liczby ułamkowej.
        /// </summary>
        public static string Tip(this double number, NumeralTip tip, bool zeroAsEmpty = false)
        {
            var rem = (int)number;
            // Any fraction, however small, returns Fractional before the integer rules are
            // applied.
            if (Math.Abs(number - rem) > double.Epsilon)
            {
                return tip.Fractional;
            }
            // When the last two digits exceed 20, only the last digit decides, and a final 1 takes
            // More. So 21 gives "lat" and 22 gives "lata", while 12 keeps rem = 12 and falls
            // through to More.
            if (number % 100 > 20)
            {
                rem %= 10;
                if (rem == 1)
                {
                    return tip.More;
                }
            }
            switch (rem)
            {
                // Zero yields an empty string only when zeroAsEmpty is set; otherwise it falls
                // through to More.
                case 0: if (zeroAsEmpty) return string.Empty; break;
                case 1: return tip.One;
                case 2:
                case 3:
                case 4:
                    return tip.TwoTofour;
            }
            return tip.More;
        }
        /// <summary>Ilość i odpowiednia podpowiedź do jej liczby mnogiej lub pojedyńczej.</summary>
        public static string WithTip(this int value, NumeralTip numeralTip, bool zeroAsEmpty = false)
        {
            return WithTip((double)value, numeralTip, zeroAsEmpty);
        }

        /// <summary>Ilość i odpowiednia podpowiedź do jej liczby mnogiej lub pojedyńczej.</summary>
        public static string WithTip(this double value, NumeralTip numeralTip, bool zeroAsEmpty = false)
        {
            string s = Tip(value, numeralTip, zeroAsEmpty);
            // The number is dropped together with the empty form, so a zero part vanishes
            // completely from TimeText.
            if (string.IsNullOrEmpty(s) && zeroAsEmpty)
            {
                return "";
            }
            return value.ToString() + ' ' + s;
        }
        public static string ByteSize(this long value)
        {
            double div = 1;
            int exp = 0;
            // The condition reduces to value / div > 511, so a unit is used only up to 511 of it.
            // For example, 500 prints "500 B" and 600 prints "0.6 KB". For the largest long the
            // loop stops at EB, and negative values print in bytes.
            for (; (value + 513d * div) / div > 1024; exp++)
            {
                div *= 1024;
            }
            return (value / div).ToString("0.# ") + ByteSizeUnits[exp];
        }
        public static readonly string[] ByteSizeUnits = new[] { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        public static string TimeAgo(this TimeSpan ago)
        {
            // Seconds are truncated, so anything below ten seconds, including a negative span,
            // reads "teraz". The later ranges divide and truncate, so 7300 seconds gives "2
            // godziny temu".
            var secs = (int)ago.TotalSeconds;
            if (secs < 10)
            {
                return "teraz";
            }
            else if (secs < 60)
            {

                return SecondTips.GetValue(secs) + " temu";
            }
            else if (secs < 3600)
            {
                return MinuteTips.GetValue(secs / 60) + " temu";
            }
            else if (secs < 86400)
            {
                return HourTips.GetValue(secs / 3600) + " temu";
            }
            else
            {
                return DayTips.GetValue(secs / 86400) + " temu";
            }
        }
    }

}
