using System;
using System.ComponentModel;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Typ kontenera
    /// </summary>
    [Serializable]
    public enum UiContainerType
    {
        /// <summary>
        /// Formularz
        /// </summary>
        [Description("Formularz")] Form,

        /// <summary>
        /// Podgląd
        /// </summary>
        [Description("Podgląd")] PreviewForm,

        /// <summary>
        /// Panel
        /// </summary>
        [Description("Panel")] Panel,

        /// <summary>
        /// Błąd
        /// </summary>
        Error,

        /// <summary>
        /// Lista
        /// </summary>
        [Description("Lista")] List,

        /// <summary>
        /// Raport
        /// </summary>
        // ReSharper disable once InconsistentNaming
        [Description("Raport")] Report, 

        /// <summary>
        /// Menu
        /// </summary>
        Menu, 

        /// <summary>
        /// Niestandardowy
        /// </summary>
        Custom,

        /// <summary>
        /// Tabela przestawna
        /// </summary>
        [Description("Tabela przestawna")] Pivot,

        /// <summary>
        /// Harmonogram
        /// </summary>
        [Description("Harmonogram")] Scheduler,

        /// <summary>
        /// Lista wyboru
        /// </summary>
        [Description("Lista wyboru")] Lookup,

        /// <summary>
        /// Wydruk
        /// </summary>
        [Description("Wydruk")] Print
    }
}
