/*
 * Holds a start and end DateTime pair; Separator is the text that SplitPeriodDates divides period
 * strings on.
 */
using System;

namespace Worm.Ui.Core
{
    public class DatePeriod
    {
        public const string Separator = "...";

        public DateTime DateFrom;
        public DateTime DateTo;

        public DatePeriod(DateTime dateFrom, DateTime dateTo)
        {
            DateFrom = dateFrom;
            DateTo = dateTo;
        }
    }
}
