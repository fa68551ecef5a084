using System;
using System.Linq;
using System.Linq.Expressions;
using Hydra.Core;
using Worm;

namespace Hydra.Enova
{
    [DbTable("Adresy", TableFlags.Normal | TableFlags.Split)]
    public sealed class Address : EnovaObject<Address>, IAddress, IFormattable
    {
        private Contractor _contractor;

        /// <summary>
        /// Identyfikator obiektu właściciela.
        /// </summary>
        [DbField("Host")]
        public int OwnerId { get; set; }

        /// <summary>
        /// Typ obiektu właściciela.
        /// </summary>
        [DbField("HostType")]
        public string OwnerType { get; set; }

        /// <summary>
        /// Pobiera lub ustawia typ adresu.
        /// </summary>
        [DbField("Typ")]
        public AddressType Type { get; set; }

        /// <summary>
        /// Pobiera lub ustawia miejscowość.
        /// </summary>
        [DbField("AdresMiejscowosc")]
        public string Place { get; set; }

        /// <summary>
        /// Pobiera lub ustawia kod pocztowy dla krajowych adresów.
        /// </summary>
        [DbField("AdresKodPocztowy")]
        public int PostCodeInt { get; set; }

        /// <summary>
        /// Pobiera lub ustawia kod pocztowy dla zagranicznych adresów.
        /// </summary>
        [DbField("AdresZagranicznyKodPocztowy")]
        public string PostCodeForeign { get; set; }

        /// <summary>
        /// Pobiera lub ustawia nazwę ulicy.
        /// </summary>
        [DbField("AdresUlica")]
        public string Street { get; set; }

        /// <summary>
        /// Pobiera lub ustawia numer domu.
        /// </summary>
        [DbField("AdresNrDomu")]
        public string HouseNo { get; set; }

        /// <summary>
        /// Pobiera lub ustawia numer lokalu.
        /// </summary>
        [DbField("AdresNrLokalu")]
        public string ApartmentNo { get; set; }

        /// <summary>
        /// Pobiera lub ustawia kod kraju.
        /// </summary>
        /// <remarks>Operuje przedrostkiem kraju, taki jak "PL" dla Polski.</remarks>
        [DbField("AdresKodKraju")]
        public string Country { get; set; }

        /// <summary>
        /// Pobiera lub ustawia numer telefonu.
        /// </summary>
        [DbField("AdresTelefon")]
        public string Phone { get; set; }

        /// <summary>
        /// Pobiera wartość wskazującą, czy jest to krajowy adres.
        /// </summary>
        /// <remarks>Adres jest uznawany za krajowy, jeśli właściwość <see cref="Country"/>
        /// nie ma wartości lub jej wartość to "PL".</remarks>
        public bool IsDomestic => string.IsNullOrEmpty(Country) || Country == "PL";

        /// <summary>
        /// Pobiera lub ustawia nazwę miejscowości adresu.
        /// </summary>
        public string Name
        {
            get { return Place; }
            set { }
        }

        /// <summary>
        /// Pobiera lub ustawia kod pocztowy.
        /// </summary>
        public string PostCode
        {
            get
            {
                if (IsDomestic)
                    return GetPostCode(PostCodeInt);
                return PostCodeForeign;
            }
            set
            {
                if (IsDomestic)
                    PostCodeInt = GetPostCode(value);
                else
                    PostCodeForeign = value;
            }
        }
        /// <summary>
        /// Pobiera adres do wyświetlenia.
        /// </summary>
        public string Text
        {
            get { return ToString(); }
        }

        internal static int GetPostCode(string postCode)
        {
            if (String.IsNullOrEmpty(postCode))
                return 0;
            var digits = postCode.Where(Char.IsDigit).ToArray();
            if (digits.Any())
                return Int32.Parse(new String(digits));
            return 0;
        }

        internal static string GetPostCode(int postCode)
        {
            return postCode == 0 ? String.Empty : postCode.ToString("00-000");
        }

        #region IAddress Members
        /// <summary>
        /// Pobiera kontrahenta, do którego należy adres.
        /// </summary>
        public IContractor Contractor => _contractor ?? (_contractor = DbObject<Contractor>.GetOrCreate(OwnerId));

        #endregion

        /// <summary>
        /// Pobiera zestaw adresów kontrahenta.
        /// </summary>
        /// <param name="contractor">Kontrahent.</param>
        /// <returns>Zestaw adresów kontrahenta.</returns>
        public static DbSet<Address> Load(IContractor contractor)
        {
            return Where(a => a.OwnerId == contractor.Id
                           && a.OwnerType == "Kontrahenci"
                           && a.Type == AddressType.Main).Load();
        }

        /// <summary>
        /// Pobiera zestaw adresów osoby kontaktowej.
        /// </summary>
        /// <param name="person">Osoba kontaktowa.</param>
        /// <returns>Zestaw adresów osoby kontaktowej.</returns>
        public static DbSet<Address> Load(ContactPerson person)
        {
            return Where(a => a.OwnerId == person.Id
                           && a.OwnerType == "KontaktyOsoby"
                           && a.Type == AddressType.Main).Load();
        }

        /// <summary>
        /// Pobiera tekst adresu z domyślnym formatowaniem.
        /// </summary>
        /// <returns>Tekst adresu.</returns>
        public override string ToString()
        {
            return AddressFormatter.Format(this, null);
        }

        /// <summary>
        /// Pobiera tekst adresu zgodny z żądanym formatem.
        /// </summary>
        /// <param name="format">Format wyświetlania adresu.
        /// Domyślnie używane jest DisplayFormat.</param>
        /// <returns>Tekst adresu.</returns>
        public string ToString(string format)
        {
            return AddressFormatter.Format(this, format);
        }

        /// <summary>
        /// Pobiera tekst adresu zgodny z żądanym formatem.
        /// </summary>
        /// <param name="format">Format wyświetlania adresu.
        /// Domyślnie używane jest DisplayFormat.</param>
        /// <param name="provider">Nie jest używany.</param>
        /// <returns>Tekst adresu.</returns>
        public string ToString(string format, IFormatProvider provider)
        {
            return ToString(format);
        }
    }
}
