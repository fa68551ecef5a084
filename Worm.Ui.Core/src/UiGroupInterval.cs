/*
 * Lists the ways a column's values can be grouped: by date parts, by calendar age, alphabetically,
 * numerically, by hour or by a custom rule; the values are implicit, from 0 for Default to 17 for
 * Custom.
 */
using System;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Integers differ from UiColumnGroupInterval even for shared names: there DateMonth is 3 and
    /// DateYear is 4, here they are 7 and 9, so casting UiColumnGroupInterval.DateMonth (3) gives
    /// DateDayOfWeek; map the two types by name.
    /// </summary>
    [Serializable]
    public enum UiGroupInterval
    {
        /// <summary>
        /// Wartości domyślne
        /// </summary>
        Default,

        /// <summary>
        /// Data
        /// </summary>
        Date,

        /// <summary>
        /// Dzień
        /// </summary>
        DateDay,

        /// <summary>
        /// Dzień tygodnia
        /// </summary>
        DateDayOfWeek,

        /// <summary>
        /// Dzień roku
        /// </summary>
        DateDayOfYear,

        /// <summary>
        /// Tydzień miesiąca
        /// </summary>
        DateWeekOfMonth,

        /// <summary>
        /// Tydzień roku
        /// </summary>
        DateWeekOfYear,

        /// <summary>
        /// Miesiąc
        /// </summary>
        DateMonth,

        /// <summary>
        /// Kwartał
        /// </summary>
        DateQuarter,

        /// <summary>
        /// Rok
        /// </summary>
        DateYear,

        /// <summary>
        /// Rok kalendarzowy
        /// </summary>
        YearAge,

        /// <summary>
        /// Miesiąc kalendarzowy
        /// </summary>
        MonthAge,

        /// <summary>
        /// Tydzień kalendarzowy
        /// </summary>
        WeekAge,

        /// <summary>
        /// Dzień kalendarzowy
        /// </summary>
        DayAge,

        /// <summary>
        /// Alfabetycznie
        /// </summary>
        Alphabetical,

        /// <summary>
        /// Liczbowy
        /// </summary>
        Numeric,

        /// <summary>
        /// Godzina
        /// </summary>
        Hour,

        /// <summary>
        /// Zdefiniowany przez użytkownika
        /// </summary>
        Custom
    }
}
