using System;
using Worm;

namespace Hydra.Forte
{

	/// <summary>
	/// Strefa Słownika działań z przechowywanymi kontaktami.
	/// </summary>
	[DbTable("SSCommon.STContacts", null)]
	public class StContact : StNamedObject<StContact>
	{
		/// <summary>
		/// Pobiera lub ustawia Guid głównego kontaktu.
		/// </summary>
		[DbField("MainPostOfficeAddress")]
		internal Guid MainPostOfficeAddressGuid { get; set; }

        /// <summary>
        /// Pobiera lub ustawia Guid głównego kontaktu.
        /// </summary>
        [DbField("MainTeleItContact")]
        internal Guid MainTeleItContactGuid { get; set; }

        private StTeleItContact _teleItContact;
        /// <summary>
        /// Pobiera główny kontakt telefoniczny.
        /// </summary>
        public StTeleItContact TeleItContact => _teleItContact ?? (_teleItContact = StTeleItContact.Get(MainTeleItContactGuid));

		private StAddress _address;
		/// <summary>
		/// Pobiera główny kontakt adresowy.
		/// </summary>
		public StAddress Address => _address ?? (_address = StAddress.Get(MainPostOfficeAddressGuid));
	}
}
