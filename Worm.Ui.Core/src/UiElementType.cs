/*
 * Defines the option sets that screen definitions choose from: resource kinds, pivot field areas
 * and total placement, filter and editor kinds, group summary layout, message buttons and icons,
 * scheduler settings, sorting, vertical alignment, and UIT action context and source. Unless a
 * value is given explicitly, its integer is its declaration position counted from 0, which is also
 * what an unset field holds, so new names belong at the end of each list. Some values carry Polish
 * labels through Description or Display attributes. UiMessageIcon gives several names one integer,
 * such as Error, Hand and Stop at 0x10, so comparisons cannot tell them apart and ToString returns
 * just one of those names.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Typ zasobu
    /// </summary>
    public enum UiElementType
    {
        /// <summary>
        /// Nie zdefiniowany
        /// </summary>
        Unknown,

        /// <summary>
        /// Panel
        /// </summary>
        Panel,

        /// <summary>
        /// Zakładka
        /// </summary>
        Tab,

        /// <summary>
        /// Element
        /// </summary>
        Item,

        /// <summary>
        /// Panel stosu pionowy
        /// </summary>
        StackPanel,

        /// <summary>
        /// Panel stosu poziomy
        /// </summary>
        HStackPanel,

        /// <summary>
        /// Siatka
        /// </summary>
        // ReSharper disable once InconsistentNaming
        Grid,

        /// <summary>
        /// Akcja
        /// </summary>
        Action,

        /// <summary>
        /// Akcja tekstowa
        /// </summary>
        // ReSharper disable once InconsistentNaming
        UitAction,

        /// <summary>
        /// Akcja wyświetlająca komunikat
        /// </summary>
        Message,

        /// <summary>
        /// Raport analizy
        /// </summary>
        AnalysisReport,

        /// <summary>
        /// Raport
        /// </summary>
        Report,

        /// <summary>
        /// Raport poprzez obiekt w bazie danych
        /// </summary>
        DbObjectReport,

        /// <summary>
        /// Raport wydruku
        /// </summary>
        PrintReport,

        /// <summary>
        /// Raport tabeli przestawnej
        /// </summary>
        PivotReport,

        /// <summary>
        /// Raport siatki
        /// </summary>
        GridReport,

        /// <summary>
        /// Raport wydruku bazowy
        /// </summary>
        BasePrintReport,

        /// <summary>
        /// Wskaźnik
        /// </summary>
        GaugeReport
    }

    /// <summary>
    /// Obszar pola (kolumny) tabeli przestawnej
    /// </summary>
    [Serializable]
    public enum UiFieldArea
    {
        /// <summary>
        /// Wiersze
        /// </summary>
        RowArea,

        /// <summary>
        /// Kolumny
        /// </summary>
        ColumnArea,

        /// <summary>
        /// Filtry
        /// </summary>
        FilterArea,

        /// <summary>
        /// Dane
        /// </summary>
        DataArea
    }

    /// <summary>
    /// Lokalizacja sum kolumny w tabeli przestawnej
    /// </summary>
    [Serializable]
    public enum UiFieldColumnTotalsLocation
    {
        /// <summary>
        /// Na końcu
        /// </summary>
        Far,

        /// <summary>
        /// Sąsiaduje
        /// </summary>
        Near
    }

    /// <summary>
    /// Lokalizacja sum pola wiersza w tabeli przestawnej
    /// </summary>
    [Serializable]
    public enum UiFieldRowTotalsLocation
    {
        /// <summary>
        /// Drzewo
        /// </summary>
        Tree,

        /// <summary>
        /// Końcowy
        /// </summary>
        Far,

        /// <summary>
        /// Sąsiaduje
        /// </summary>
        Near
    }

    /// <summary>
    /// Tryb wyrażenia niezwiązanego
    /// </summary>
    [Serializable]
    public enum UiFieldUnboundExpressionMode
    {
        /// <summary>
        /// Wartość domyślna
        /// </summary>
        Default,

        /// <summary>
        /// Używa wartości
        /// </summary>
        UseSummaryValues
    }

    /// <summary>
    /// Typ filtra listy odwołań
    /// </summary>
    [Serializable]
    public enum UiFilterType
    {
        /// <summary>
        /// Baza danych
        /// </summary>
        Database,

        /// <summary>
        /// Skrypt
        /// </summary>
        Script,

        /// <summary>
        /// Pole obiektu (filtr bazy danych na polu)
        /// </summary>
        Field = Database
    }


    /// <summary>
    /// Orientacja
    /// </summary>
    [Serializable]
    public enum UiOrientation
    {
        /// <summary>
        /// Horyzontalna
        /// </summary>
        Horizontal,

        /// <summary>
        /// Wertykalna
        /// </summary>
        Vertical
    }

    /// <summary>
    /// Typ filtra rekordu
    /// </summary>
    [Serializable]
    public enum UiResourceFilterType
    {
        /// <summary>
        /// Pusty
        /// </summary>
        Empty = 0,

        /// <summary>
        /// Pole tekstowe
        /// </summary>
        TextEdit = 1,

        /// <summary>
        /// Pole liczbowe
        /// </summary>
        SpinEdit = 2,

        /// <summary>
        /// Przełącznik
        /// </summary>
        CheckEdit = 3,

        /// <summary>
        /// Obiekt
        /// </summary>
        Object = 4,

        /// <summary>
        /// Słownik
        /// </summary>
        Dictionary = 5
    }

    /// <summary>
    /// Sposób wyświetlania podsumowania grupy w widoku tabeli
    /// </summary>
    [Serializable]
    public enum UiGroupSummaryDisplayMode
    {
        /// <summary>
        /// Jeden wiersz
        /// </summary>
        [Display(Name = "Jeden wiersz")] Default,

        /// <summary>
        /// Wyrównane do kolumn
        /// </summary>
        [Display(Name = "Wyrównane do kolumn")] AlignByColumns
    }

    /// <summary>
    /// Typ przyciku komunikatu
    /// </summary>
    [Serializable]
    public enum UiMessageButton
    {
        /// <summary>
        /// Ok
        /// </summary>
        Ok,

        /// <summary>
        /// Ok i anuluj
        /// </summary>
        OkCancel
    }

    /// <summary>
    /// Ikona komunikatu
    /// </summary>
    [Serializable]
    public enum UiMessageIcon
    {
        /// <summary>
        /// Brak
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Błąd
        /// </summary>
        Error = 0x00000010,

        /// <summary>
        /// Dłoń
        /// </summary>
        Hand = 0x00000010,

        /// <summary>
        /// Stop
        /// </summary>
        Stop = 0x00000010,

        /// <summary>
        /// Zapytanie
        /// </summary>
        Question = 0x00000020,

        /// <summary>
        /// Wykrzyknik
        /// </summary>
        Exclamation = 0x00000030,

        /// <summary>
        /// Gwiazdka
        /// </summary>
        Asterisk = 0x00000040,

        /// <summary>
        /// Ostrzeżenie
        /// </summary>
        Warning = 0x00000030,

        /// <summary>
        /// Informacja
        /// </summary>
        Information = 0x00000040
    }

    /// <summary>
    /// Rodzaj wyświetlania obiektu
    /// </summary>
    [Serializable]
    public enum UiObjectStyle
    {
        /// <summary>
        /// Edytowalne pole z przyciskiem
        /// </summary>
        ButtonEdit,

        /// <summary>
        /// Pole wyboru z listy
        /// </summary>
        LookupEdit,
    }

    /// <summary>
    /// Pozycja ramki harmonogramu
    /// </summary>
    [Flags]
    [Serializable]
    // ReSharper disable once InconsistentNaming
    public enum UiSchedulerEventPlace
    {
        /// <summary>
        /// Empty set; with Flags, HasFlag(None) is true for every value, because any value ANDed
        /// with 0 equals 0, so test for None with == instead.
        /// </summary>
        None = 0,
        /// <summary>
        /// Bit 0. These bits differ from UiButtonPlace, where Menu is 2 and Toolbar is 4: casting
        /// UiButtonPlace.Menu (2) to this type yields Toolbar, so convert between the two by name
        /// or by an explicit mapping, not by a cast.
        /// </summary>
        Menu = 1,
        /// <summary>
        /// Bit 1; combining Menu | Toolbar gives 1 | 2 = 3.
        /// </summary>
        Toolbar = 2,
        /// <summary>
        /// Equals Menu | Toolbar, so a value holding both bits prints as MenuToolbar rather than a
        /// comma-separated list, because ToString prefers an exact named match; HasFlag(Menu) and
        /// HasFlag(Toolbar) are both true for it.
        /// </summary>
        MenuToolbar = 3
    }

    /// <summary>
    /// Typ skali harmonogramu
    /// </summary>
    [Serializable]
    public enum UiSchedulerScaleType
    {
        /// <summary>
        /// Values are implicit, 0 to 6 in the alphabetical order below, so Day is 0 and also the
        /// default of an unset field; inserting a name anywhere but the end shifts every later
        /// integer and changes what stored or serialized numbers mean.
        /// </summary>
        Day,
        FixedInterval,
        /// <summary>
        /// Value 2: numeric order does not follow interval length, since Hour (2) compares greater
        /// than Day (0) and Week (5) greater than Month (3), so do not rank scales with &lt; or
        /// &gt;.
        /// </summary>
        Hour,
        Month,
        Quarter,
        Week,
        /// <summary>
        /// Last value, 6; append new scale types after it to keep existing integers unchanged.
        /// </summary>
        Year
    }

    /// <summary>
    /// Typ widoku harmonogramu
    /// </summary>
    [Serializable]
    public enum UiSchedulerViewType
    {
        /// <summary>
        /// DayView is 0 and therefore the default of an unset field; values run 0 to 4 in
        /// declaration order.
        /// </summary>
        DayView,
        MonthView,
        TimelineView,
        /// <summary>
        /// Value 3; WeekView and WorkWeekView are distinct values, so code branching on one does
        /// not cover the other.
        /// </summary>
        WeekView,
        /// <summary>
        /// Value 4, the last; new views appended after it keep earlier integers stable.
        /// </summary>
        WorkWeekView
    }

    /// <summary>
    /// Sposób sortowania kolumny
    /// </summary>
    [Serializable]
    public enum UiSortOrder
    {
        /// <summary>
        /// Rosnąco
        /// </summary>
        [Description("Rosnąco")] Ascending,

        /// <summary>
        /// Malejąco
        /// </summary>
        [Description("Malejąco")] Descending,

        /// <summary>
        /// Brak
        /// </summary>
        [Description("Brak")] None,

        Asc = Ascending,
        Desc = Descending
    }

    /// <summary>
    /// Wyrównanie pionowe
    /// </summary>
    [Serializable]
    public enum UiVerticalAlignment
    {
        /// <summary>
        /// Rozciągnij
        /// </summary>
        Stretch,

        /// <summary>
        /// Środek
        /// </summary>
        Center,

        /// <summary>
        /// Góra
        /// </summary>
        Top,

        /// <summary>
        /// Dół
        /// </summary>
        Bottom
    }

    /// <summary>
    /// Kontekst akcji UIT
    /// </summary>
    [Serializable]
    public enum UitActionContext
    {
        /// <summary>
        /// Brak
        /// </summary>
        None,

        /// <summary>
        /// Obiekt
        /// </summary>
        Object,

        /// <summary>
        /// Wszystkie rekordy
        /// </summary>
        AllRows,

        /// <summary>
        /// Zaznaczone rekordy
        /// </summary>
        SelectedRows
    }

    /// <summary>
    /// Typ definicji UIT
    /// </summary>
    [Serializable]
    public enum UitType
    {
        /// <summary>
        /// Plik
        /// </summary>
        File,

        /// <summary>
        /// Zasób
        /// </summary>
        Resource,

        /// <summary>
        /// Baza danych
        /// </summary>
        Database,

        /// <summary>
        /// Pojedynczy plik
        /// </summary>
        SingleFile = File
    }
}
