using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.CRM;
using Hydra.Core;
using Worm;

namespace Hydra.Enova
{
    /// <summary>
    /// Reprezentuje abstrakcyjny podmiot.
    /// </summary>
    [DbTable("Kontrahenci", TableFlags.Split)]
    public abstract class ContractorBase<T> : NamedEnovaObject<T>, IContractor, IContact where T : NamedEnovaObject<T>, new()
    {
        /// <summary>
        /// Numer identyfikacji podatkowej.
        /// </summary>
        [DbField("NIP")]
        public string VatRegNo { get; set; }
        /// <summary>
        /// Numer telefonu komórkowego.
        /// </summary>
        [DbField("KontaktTelefonKomorkowy")]
        public string CellPhone { get; set; }
        /// <summary>
        /// Adres poczty elektronicznej.
        /// </summary>
        [DbField("KontaktEMAIL")]
        public string Email { get; set; }
        /// <summary>
        /// Identyfikator sposobu zapłaty.
        /// </summary>
        [DbField("SposobZaplaty")]
        public int PaymentMethodId { get; set; }
        /// <summary>
        /// Termin zapłaty dni.
        /// </summary>
        [DbField("Termin")]
        public int PaymentTermDays { get; set; }
        /// <summary>
        /// Komunikat systemowy.
        /// </summary>
        [DbField("Komunikat")]
        public string Message { get; set; }
        /// <summary>
        /// Komentarze.
        /// </summary>
        [DbField("Uwagi")]
        public string Comments { get; set; }
        /// <summary>
        /// Wartość wskazująca, czy obiekt jest zablokowany.
        /// </summary>
        [DbField("Blokada")]
        public bool IsLocked { get; set; }
        /// <summary>
        /// Rodzaj podmiotu.
        /// </summary>
        [DbField("RodzajPodmiotu")]
        public EntityType EntityType { get; set; }
        /// <summary>
        /// Rodzaj podmiotu zakupującego.
        /// </summary>
        [DbField("RodzajPodmiotuZakup")]
        public EntityType PurchaseEntityType { get; set; }
        /// <summary>
        /// Limit kredytu udzielonego przez firmę podmiotowi.
        /// </summary>
        [DbField("LimitKredytuValue")]
        private decimal _limit;
        /// <summary>
        /// Waluta limitu kredytu udzielonego przez firmę podmiotowi.
        /// </summary>
        [DbField("LimitKredytuSymbol")]
        private string _limitCurrency;
        /// <summary>
        /// Identyfikator domyślnego cennika sprzedaży.
        /// </summary>
        [DbField("CenaTowaru")]
        public int ArticlePriceDefId { get; set; }
        /// <summary>
        /// Rabat procentowy.
        /// </summary>
        [DbField("RabatTowaru")]
        public decimal DiscountPercent { get; set; }
        private PriceDef _articlePriceDef;
        private PaymentMethod _paymentMethod;
        private DbSet<Settlement> _settlements;
        private DbSet<Address> _addresses;
        private DbSet<Location> _locations;
        private Operator _manager;
        private Address _defaultAddress;
        private DbSet<ContactPerson> _contactPersons;
        private IEnumerable<ContactPerson> _contactPersonsAll;
        private DbSet<Project> _projects;
        private DbSet<ArticleContractorPrice> _articlePrices;
        private Patron _patron;

        /// <summary>
        /// Pobiera cennik używany przy sprzedaży.
        /// </summary>
        public PriceDef ArticlePriceDef
        {
            get { return _articlePriceDef ?? (_articlePriceDef = PriceDef.Get(ArticlePriceDefId)); }
        }

        /// <summary>
        /// Pobiera numer telefonu z domyślnego adresu.
        /// </summary>
        public string Phone => ((Address)DefaultAddress).Phone;

        /// <summary>
        /// Pobiera lub ustawia sposób zapłaty.
        /// </summary>
        public PaymentMethod PaymentMethod
        {
            get { return _paymentMethod ?? (_paymentMethod = PaymentMethod.Get(PaymentMethodId)); }
            set
            {
                _paymentMethod = value;
                PaymentMethodId = value?.Id ?? DbObject.ZeroId;
            }
        }

        /// <summary>
        /// Pobiera lub ustawia wartość wskazującą, czy udzielono kredyt danemu kontrahentowi.
        /// </summary>
        public bool HasLimit
        {
            get { return _limit != 0M; }
            set { }
        }

        /// <summary>
        /// Pobiera lub ustawia wysokość limitu wraz z walutą.
        /// </summary>
        public CurrencyValue Limit
        {
            get { return new CurrencyValue(_limit, _limitCurrency); }
            set
            {
                _limit = value.Amount;
                _limitCurrency = value.Currency.Name;
            }
        }

        /// <summary>
        /// Pobiera zestaw rozliczeń kontrahenta.
        /// </summary>
        public DbSet<Settlement> Settlements
        {
            get { return _settlements ?? (_settlements = Settlement.Load(this)); }
        }

        /// <summary>
        /// Pobiera wartość określającą saldo kontrahenta.
        /// </summary>
        public CurrencyValue Saldo
        {
            get
            {
                return Settlements.Any()
                    ? new CurrencyValue(Settlements.Sum(s =>
                        (s.Type == SettlementType.Income)
                            ? s.Value - s.ClearedValue
                            : -(s.Value - s.ClearedValue)), Settlements.First().Currency)
                    : CurrencyValue.Zero;
            }
        }

        /// <summary>
        /// Pobiera wartość przeterminowanych zaległości kontrahenta.
        /// </summary>
        public CurrencyValue OverduedReceivables
        {
            get
            {
                var thresholdDate = DateTime.Now;
                var overduedSettlements = Settlements.Where(s =>
                        s.Type == SettlementType.Income && s.Term <= thresholdDate);

                if (overduedSettlements.Any())
                {
                    return new CurrencyValue(overduedSettlements.Sum(s => s.Value - s.ClearedValue),
                        Settlements.First().Currency);
                }
                return CurrencyValue.Zero;
            }
        }

        /// <summary>
        /// Pobiera zestaw adresów kontrahenta.
        /// </summary>
        public IEnumerable<IAddress> Addresses
        {
            get { return _addresses ?? (_addresses = Address.Load(this)); }
        }

        /// <summary>
        /// Pobiera zestaw obiektów określających lokalizację magazynową kontrahenta.
        /// </summary>
        public DbSet<Location> Locations
        {
            get { return _locations ?? (_locations = Location.Load(this)); }
        }

        /// <summary>
        /// Pobiera menadżera, który jest odpowiedzialny za kontrahenta.
        /// </summary>
        public Operator Manager
        {
            get
            {
                if (_manager == null)
                {
                    var manager = DbObject<ContractorManager>.GetCached(m => m.ContractorId == Id && m.IsActive)
                        ?? DbObject<ContractorManager>.Get(m => m.ContractorId == Id && m.IsActive);

                    _manager = manager?.Operator;
                }
                return _manager;
            }
        }

        /// <summary>
        /// Pobiera domyślny adres.
        /// </summary>
        public IAddress DefaultAddress
        {
            get { return _defaultAddress ?? (_defaultAddress = (Address)Addresses.FirstOrDefault() ?? new Address()); }
        }

        /// <summary>
        /// Pobiera lub ustawia miejscowość kontrahenta.
        /// </summary>
        public string Place
        {
            get { return DefaultAddress.Place; }
            set { DefaultAddress.Place = value; }
        }

        /// <summary>
        /// Pobiera lub ustawia kod kontrahenta.
        /// </summary>
        public string PostCode
        {
            get { return DefaultAddress.PostCode; }
            set { DefaultAddress.PostCode = value; }
        }

        /// <summary>
        /// Pobiera lub ustawia nazwę ulicy kontrahenta.
        /// </summary>
        public string Street
        {
            get { return DefaultAddress.Street; }
            set { DefaultAddress.Street = value; }
        }

        /// <summary>
        /// Pobiera lub ustawia numer domu kontrahenta.
        /// </summary>
        public string HouseNo
        {
            get { return DefaultAddress.HouseNo; }
            set { DefaultAddress.HouseNo = value; }
        }

        /// <summary>
        /// Pobiera lub ustawia numer lokalu kontrahenta.
        /// </summary>
        public string ApartmentNo
        {
            get { return DefaultAddress.ApartmentNo; }
            set { DefaultAddress.ApartmentNo = value; }
        }

        /// <summary>
        /// Pobiera lub ustawia kod kraju kontrahenta.
        /// </summary>
        public string Country
        {
            get { return DefaultAddress.Country; }
            set { DefaultAddress.Country = value; }
        }

        /// <summary>
        /// Pobiera zestaw osób kontakowych przypisanych do kontrahenta.
        /// </summary>
        public DbSet<ContactPerson> ContactPersons
        {
            get { return _contactPersons ?? (_contactPersons = ContactPerson.Load(this)); }
        }

        /// <summary>
        /// Pobiera zestaw osób kontakowych (bez paginacji i filtrowania) przypisanych do kontrahenta.
        /// </summary>
        public IEnumerable<ContactPerson> ContactPersonsAll
        {
            get
            {
                return _contactPersonsAll ?? (_contactPersonsAll =
                    PersonContractor.Load(this)
                        .Select(pc => pc.ContactPerson)
                        .ToArray());
            }
        }

        /// <summary>
        /// Pobiera zestaw Projektów kontrahenta.
        /// </summary>
        public DbSet<Project> Projects
        {
            get { return _projects ?? (_projects = Project.Load(this)); }
        }

        /// <summary>
        /// Pobiera zestaw cen indeksów
        /// </summary>
        public DbSet<ArticleContractorPrice> ArticlePrices
        {
            get { return _articlePrices ?? (_articlePrices = ArticleContractorPrice.Load(this)); }
        }

        #region IContractor Members
        /// <summary>
        /// Pobiera opiekuna kontrahenta.
        /// </summary>
        public Patron Patron
        {
            get { return _patron ?? (_patron = Patron.Get(this)); }
        }

        /// <summary>
        /// Pobiera cenę indeksu dla kontrahenta.
        /// </summary>
        /// <param name="articleId">Identyfikator indeksu.</param>
        public Price GetPrice(int articleId)
        {
            return ArticleContractorPrice.Get(Id, articleId)?.Price;
        }
        #endregion

        #region NamedEnovaObject
        /// <summary>
        /// Wstawia lub aktualizuje obiekt.
        /// </summary>
        public override Result Save()
        {
            return Save(EnovaLoader.DefaultCredential);
        }

        /// <summary>
        /// Usuwa obiekt.
        /// </summary>
        public override Result Delete()
        {
            return Delete(EnovaLoader.DefaultCredential);
        }
        #endregion

        /// <summary>
        /// Wykonuje akcję na obiekcie kontrahenta.
        /// </summary>
        /// <param name="credential">Poświadczenie, którego użyć do wykonania akcji.</param>
        /// <param name="action">Akcja do wykonania na obiekcie kontrahenta.</param>
        /// <returns>Wynik operacji.</returns>
        protected override Result Action(SessionCredential credential, OperationType action)
        {
            var result = new Result();
            try
            {
                EnovaLoader.Load();
                result.Data = 0;
                Kontrahent kontrahent = null;
                using (var session = EnovaLoader.CreateSession(credential))
                {
                    var crm = CRMModule.GetInstance(session);
                    using (var transaction = session.Logout(true))
                    {
                        switch (action)
                        {
                            case OperationType.Insert:
                                kontrahent = new Kontrahent();
                                crm.Kontrahenci.AddRow(kontrahent);
                                CopyProperties(this, kontrahent);
                                break;
                            case OperationType.Update:
                                kontrahent = crm.Kontrahenci[Id];
                                CopyProperties(this, kontrahent);
                                break;
                            case OperationType.Delete:
                                kontrahent = crm.Kontrahenci[Id];
                                kontrahent.Delete();
                                break;
                        }
                        session.Events.Invoke();
                        transaction.Commit();
                    }
                    session.Save();
                }
                if (kontrahent != null)
                    result.Data = kontrahent.ID;
                Reload();
            }
            catch (Exception ex)
            {
                result.AddError(ex);
            }
            return result;
        }

        private static void CopyProperties(ContractorBase<T> source, Kontrahent target)
        {
            if (target.NIP != source.VatRegNo)
                target.NIP = source.VatRegNo ?? "";
            if (target.Termin != source.PaymentTermDays)
                target.Termin = source.PaymentTermDays;
            if (target.Kod != source.Shortcut)
                target.Kod = source.Shortcut ?? "";
            if (target.Nazwa != source.Name)
                target.Nazwa = source.Name ?? "";
            if ((string)target.Uwagi != source.Comments)
                target.Uwagi = (MemoText)(source.Comments ?? "");

            var adres = (Address)source.DefaultAddress;
            var enovaAdres = target.Adres;
            if (enovaAdres.KodKraju != adres.Country)
                enovaAdres.KodKraju = adres.Country ?? "";
            if (enovaAdres.Kraj != adres.Country)
                enovaAdres.Kraj = adres.Country ?? "";
            if (enovaAdres.KodPocztowy != adres.PostCodeInt)
                enovaAdres.KodPocztowy = adres.PostCodeInt;
            if (enovaAdres.Miejscowosc != adres.Place)
                enovaAdres.Miejscowosc = adres.Place ?? "";
            if (enovaAdres.Ulica != adres.Street)
                enovaAdres.Ulica = adres.Street ?? "";
            if (enovaAdres.NrDomu != adres.HouseNo)
                enovaAdres.NrDomu = adres.HouseNo ?? "";
            if (enovaAdres.NrLokalu != adres.ApartmentNo)
                enovaAdres.NrLokalu = adres.ApartmentNo ?? "";
            if (enovaAdres.Telefon != adres.Phone)
                enovaAdres.Telefon = adres.Phone ?? "";
        }
    }
}
