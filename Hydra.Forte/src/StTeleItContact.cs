using System;
using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Strefa kontaktów telefonicznych.
    /// </summary>
    [DbTable("SSCommon.STTeleItContacts", null)]
    public class StTeleItContact : StNamedObject<StTeleItContact>
    {
        /// <summary>
        /// Pobiera lub ustawia Guid kontaktu powiązanego.
        /// </summary>
        [DbField]
        public Guid ContactGuid { get; set; }

        /// <summary>
        /// Pobiera lub ustawia numer telefonu.
        /// </summary>
        [DbField]
        public string Telephone1 { get; set; }

        /// <summary>
        /// Pobiera lub ustawia drugi numer telefonu.
        /// </summary>
        [DbField]
        public string Telephone2 { get; set; }

        /// <summary>
        /// Pobiera lub ustawia trzeci numer telefonu.
        /// </summary>
        [DbField]
        public string Telephone3 { get; set; }

        /// <summary>
        /// Pobiera lub ustawia numer faksu.
        /// </summary>
        [DbField]
        public string Fax { get; set; }

        /// <summary>
        /// Pobiera lub ustawia drugi numer faksu.
        /// </summary>
        [DbField]
        public string Fax2 { get; set; }

        /// <summary>
        /// Pobiera lub ustawia e-maila.
        /// </summary>
        [DbField]
        public string Email1 { get; set; }

        /// <summary>
        /// Pobiera lub ustawia drugi adres e-mail.
        /// </summary>
        [DbField]
        public string Email2 { get; set; }

        /// <summary>
        /// Pobiera lub ustawia WWW strony.
        /// </summary>
        [DbField("WWW")]
        public string Www { get; set; }
    }
}
