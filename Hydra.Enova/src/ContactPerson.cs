using System.Linq;
using System.Linq.Expressions;
using Hydra.Core;
using Worm;

namespace Hydra.Enova
{
    [DbTable("KontaktyOsoby", TableFlags.Normal | TableFlags.Split)]
    public sealed class ContactPerson : EnovaObject<ContactPerson>, IContact
    {
        private Contractor _contractor;
        private DbSet<PersonContractor> _personContractors;
        private DbSet<Address> _addresses;

        /// <summary>
        /// Nazwisko.
        /// </summary>
        [DbField("Nazwisko")]
        public string LastName { get; set; }
        /// <summary>
        /// Imię.
        /// </summary>
        [DbField("Imie")]
        public string FirstName { get; set; }
        /// <summary>
        /// Identyfikator bieżącego kontrahenta.
        /// </summary>
        [DbField("Kontrahent")]
        public int ContractorId { get; set; }
        /// <summary>
        /// Stanowisko.
        /// </summary>
        [DbField("Stanowisko")]
        public string Position { get; set; }
        /// <summary>
        /// Adres poczty elektronicznej.
        /// </summary>
        [DbField("KontaktEMAIL")]
        public string Email { get; set; }
        /// <summary>
        /// Numer telefonu komórkowego.
        /// </summary>
        [DbField("KontaktTelefonKomorkowy")]
        public string CellPhone { get; set; }
        /// <summary>
        /// Wartość wskazująca, czy osoba jest nieaktualna.
        /// </summary>
        [DbField("Nieaktualny")]
        public bool IsObsolete { get; set; }

        /// <summary>
        /// Pobiera pełną nazwę osoby.
        /// </summary>
        public string Name => FirstName + " " + LastName;

        /// <summary>
        /// Pobiera numer telefonu z pierwszego adresu osoby kontaktowej.
        /// </summary>
        public string Phone => Addresses.FirstOrDefault()?.Phone;

        /// <summary>
        /// Pobiera kontrahenta.
        /// </summary>
        public Contractor Contractor
        {
            get { return _contractor ?? (_contractor = Contractor.Get(ContractorId)); }
        }

        /// <summary>
        /// Pobiera zestaw miejsc pracy osoby kontaktowej.
        /// </summary>
        public DbSet<PersonContractor> PersonContractors
        {
            get { return _personContractors ?? (_personContractors = PersonContractor.Load(this)); }
        }

        /// <summary>
        /// Pobiera zestaw adresów przypisanych osobie kontaktowej.
        /// </summary>
        public DbSet<Address> Addresses
        {
            get { return _addresses ?? (_addresses = Address.Load(this)); }
        }

        /// <summary>
        /// Pobiera zestaw osób pracujących u kontrahenta.
        /// </summary>
        /// <param name="contractor">Kontrahent.</param>
        /// <returns>Zestaw osób pracujących u kontrahenta.</returns>
        public static DbSet<ContactPerson> Load(IContractor contractor)
        {
            return Where(person => person.ContractorId == contractor.Id && !person.IsObsolete).Load();
        }

        /// <summary>
        /// Pobiera wartość określającą nazwę osoby kontaktowej.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
