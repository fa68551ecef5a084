namespace Worm.Ui.Core
{
    /// <summary>
    /// Przedział grupowania kolumny w tabeli przestawnej
    /// </summary>
    public enum UiColumnGroupInterval
    {
        /// <summary>
        /// Wartość domyślna
        /// </summary>
        Default = 0,
        
        /// <summary>
        /// Wartość
        /// </summary>
        Value = 1,
        
        /// <summary>
        /// Data
        /// </summary>
        Date = 2,
        
        /// <summary>
        /// Miesiąc
        /// </summary>
        DateMonth = 3,
        
        /// <summary>
        /// Rok
        /// </summary>
        DateYear = 4,

        /// <summary>
        /// Zakres daty
        /// </summary>
        DateRange = 5,
        
        /// <summary>
        /// Alfabetycznie
        /// </summary>
        Alphabetical = 6,
        
        /// <summary>
        /// Tekst wyświetlany
        /// </summary>
        DisplayText = 7
    }
}
