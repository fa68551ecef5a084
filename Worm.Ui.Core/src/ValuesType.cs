/*
 * Names the source a set of values is taken from, such as a dictionary, a query or an object.
 */
namespace Worm.Ui.Core
{
    /// <summary>
    /// None is 0, the default when unset.
    /// </summary>
    public enum ValuesType
    {
        /// <summary>
        /// Brak
        /// </summary>
        None,
        /// <summary>
        /// Słownik
        /// </summary>
        Dictionary,
        /// <summary>
        /// Zapytanie
        /// </summary>
        Query,
        /// <summary>
        /// Obiekt
        /// </summary>
        Object,
        /// <summary>
        /// Słownik dodatkowy
        /// </summary>
        MultiDictionary,
        /// <summary>
        /// Wyliczenie
        /// </summary>
        Enum,
        /// <summary>
        /// Parametr filtra
        /// </summary>
        UiFilterParameter
    }
}
