// Stand-in for the enova ERP host libraries (Soneta.Magazyny, Soneta.Towary, Soneta.CRM, Soneta.Kasa,
// Soneta.Zadania): stores, lots and stock, articles, contractors, payments and tasks.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Handel;
using Soneta.Types;

namespace Soneta.Magazyny
{
    public sealed class MagazynyModule
    {
        private MagazynyModule(Session session)
        {
            Session = session;
            Magazyny = new Table<Magazyn>(session);
            GrupyDostaw = new GrupyDostawTable(session);
            Zasoby = new Table<Zasob>(session);
        }

        public Session Session { get; }
        public Table<Magazyn> Magazyny { get; }
        public GrupyDostawTable GrupyDostaw { get; }
        public Table<Zasob> Zasoby { get; }

        public static MagazynyModule GetInstance(Session session) => session.GetModule(s => new MagazynyModule(s));

        public sealed class GrupyDostawTable : Table<GrupaDostaw>
        {
            internal GrupyDostawTable(Session session) : base(session)
            {
                WgNumer = new GrupyWgNumeru(this);
            }

            public GrupyWgNumeru WgNumer { get; }
        }

        public sealed class GrupyWgNumeru
        {
            private readonly GrupyDostawTable _table;

            internal GrupyWgNumeru(GrupyDostawTable table)
            {
                _table = table;
            }

            public GrupaDostaw this[string numer, Towary.Towar towar] => this[numer].FirstOrDefault(g => g.Towar?.ID == towar?.ID && (towar == null || g.Towar == towar || towar.ID > 0));

            public IEnumerable<GrupaDostaw> this[string numer] => _table.Select("Numer", numer).ToList();
        }
    }

    /// <summary>Store (table Magazyny).</summary>
    public sealed class Magazyn : Row
    {
        public Guid Guid { get; set; }
        public string Symbol { get; set; }
        public string Nazwa { get; set; }

        protected internal override string TableName => "Magazyny";

        protected internal override void Read(IDictionary<string, object> values)
        {
            Guid = Get<Guid>(values, "Guid");
            Symbol = Get<string>(values, "Symbol");
            Nazwa = Get<string>(values, "Nazwa");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            if (Guid == Guid.Empty)
                Guid = Guid.NewGuid();
            values["Guid"] = Guid;
            values["Symbol"] = Symbol ?? "";
            values["Kod"] = Symbol ?? "";
            values["Nazwa"] = Nazwa ?? "";
        }

        public override string ToString() => Symbol;
    }

    /// <summary>Lot group: lots of an article under one number (table GrupyDostaw).</summary>
    public sealed class GrupaDostaw : Row
    {
        private int _towarId;
        private Towary.Towar _towar;

        public string Numer { get; set; }

        public Towary.Towar Towar
        {
            get { return _towar ?? (_towarId == 0 ? null : _towar = Towary.TowaryModule.GetInstance(Session).Towary[_towarId]); }
            set { _towar = value; }
        }

        protected internal override string TableName => "GrupyDostaw";

        protected internal override void Read(IDictionary<string, object> values)
        {
            Numer = Get<string>(values, "Numer");
            _towarId = Get<int>(values, "Towar");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            values["Numer"] = Numer ?? "";
            values["Towar"] = Towar?.ID ?? _towarId;
        }

        public override string ToString() => Numer;
    }

    public sealed class Partia
    {
        internal Partia(PozycjaDokHandlowego pozycja)
        {
            Pozycja = pozycja;
        }

        public PozycjaDokHandlowego Pozycja { get; }
    }

    /// <summary>Lot on hand (table Zasoby); written by the stock moves of approved documents.</summary>
    public sealed class Zasob : Row
    {
        private IDictionary<string, object> _values;

        public Towary.Towar Towar => Towary.TowaryModule.GetInstance(Session).Towary[Get<int>(_values, "Towar")];
        public Magazyn Magazyn => MagazynyModule.GetInstance(Session).Magazyny[Get<int>(_values, "Magazyn")];
        public double Ilosc => Get<double>(_values, "IloscValue");
        public double IloscDostepna => Ilosc - Get<double>(_values, "IloscRezerwowanaValue");

        public Partia Partia
        {
            get
            {
                var doc = HandelModule.GetInstance(Session).DokHandlowe[Get<int>(_values, "PartiaDokument")];
                int ident = Get<int>(_values, "PartiaPozycjaIdent");
                return new Partia(doc?.Pozycje.FirstOrDefault(p => p.Ident == ident));
            }
        }

        protected internal override string TableName => "Zasoby";

        protected internal override void Read(IDictionary<string, object> values)
        {
            _values = values;
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            foreach (var p in _values)
                values[p.Key] = p.Value;
        }
    }
}

namespace Soneta.Magazyny.Dostawy
{
    public sealed class ZasobInfo
    {
        public Zasob FocusedZasob { get; set; }
    }

    public sealed class DostawaInfo
    {
        public ZasobInfo ZasobInfo { get; } = new ZasobInfo();
    }

    /// <summary>Quantity chosen from one lot on hand.</summary>
    public sealed class DostawaWorker
    {
        public DostawaWorker(Context context, Zasob zasob)
        {
            Zasob = zasob;
            context?.Set(this);
        }

        internal Zasob Zasob { get; }
        public double Ilość { get; set; }
        public double IloscDostepna => Zasob.IloscDostepna;
        public DostawaInfo Info { get; } = new DostawaInfo();
    }
}

namespace Soneta.Towary
{
    public enum TypTowaru
    {
        Brak = 0,
        Towar = 1,
        Usluga = 2,
        Receptura = 3,
        Produkt = 4,
    }

    public sealed class TowaryModule
    {
        private TowaryModule(Session session)
        {
            Session = session;
            Towary = new Table<Towar>(session);
            Jednostki = new JednostkiTable(session);
        }

        public Session Session { get; }
        public Table<Towar> Towary { get; }
        public JednostkiTable Jednostki { get; }

        public static TowaryModule GetInstance(Session session) => session.GetModule(s => new TowaryModule(s));

        public sealed class JednostkiTable : Table<Jednostka>
        {
            internal JednostkiTable(Session session) : base(session)
            {
            }

            public Jednostka this[string kod] => Select("Kod", kod).FirstOrDefault();
        }
    }

    /// <summary>Unit of measure (table Jednostki).</summary>
    public sealed class Jednostka : Row
    {
        public Guid Guid { get; set; }
        public string Kod { get; set; }
        public string Nazwa { get; set; }

        protected internal override string TableName => "Jednostki";

        protected internal override void Read(IDictionary<string, object> values)
        {
            Guid = Get<Guid>(values, "Guid");
            Kod = Get<string>(values, "Kod");
            Nazwa = Get<string>(values, "Nazwa");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            if (Guid == Guid.Empty)
                Guid = Guid.NewGuid();
            values["Guid"] = Guid;
            values["Kod"] = Kod ?? "";
            values["Nazwa"] = Nazwa ?? Kod ?? "";
        }

        public override string ToString() => Kod;
    }

    /// <summary>Article (table Towary).</summary>
    public sealed class Towar : Row
    {
        private int _jednostkaId;
        private Jednostka _jednostka;
        private int _precyzja = 2;   // the price precision of an article, 2 unless set

        public Guid Guid { get; set; }
        public string Kod { get; set; }
        public string Nazwa { get; set; }
        public string Opis { get; set; }
        public string EAN { get; set; }
        public string PKWiU { get; set; }
        public string KodCN { get; set; }
        public TypTowaru Typ { get; set; }
        public TowaryModule Module => TowaryModule.GetInstance(Session);

        public Jednostka Jednostka
        {
            get
            {
                if (_jednostka != null || Session == null)
                    return _jednostka;
                // a new article gets the default unit "szt" (else the first unit defined)
                return _jednostka = _jednostkaId != 0 ? Module.Jednostki[_jednostkaId] : Module.Jednostki["szt"] ?? Module.Jednostki.FirstOrDefault();
            }
            set { Session?.CheckEdit(); _jednostka = value ?? throw new ArgumentException("Nieznana jednostka miary."); }
        }

        internal string JednostkaSymbol => Jednostka?.Kod ?? "";

        protected internal override string TableName => "Towary";

        protected internal override void Read(IDictionary<string, object> values)
        {
            Guid = Get<Guid>(values, "Guid");
            Kod = Get<string>(values, "Kod");
            Nazwa = Get<string>(values, "Nazwa");
            Opis = Get<string>(values, "Opis");
            EAN = Get<string>(values, "EAN");
            PKWiU = Get<string>(values, "SWW");
            KodCN = Get<string>(values, "KodCN");
            Typ = Get<TypTowaru>(values, "Typ");
            _jednostkaId = Get<int>(values, "Jednostka");
            _precyzja = Get<int>(values, "Precyzja");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            if (string.IsNullOrEmpty(Kod))
                throw new InvalidOperationException("Towar musi mieć kod.");
            if (Guid == Guid.Empty)
                Guid = Guid.NewGuid();
            values["Guid"] = Guid;
            values["Kod"] = Kod;
            values["Nazwa"] = Nazwa ?? "";
            values["Opis"] = Opis ?? "";
            values["EAN"] = EAN ?? "";
            values["SWW"] = PKWiU ?? "";
            values["KodCN"] = KodCN ?? "";
            values["Typ"] = (int)Typ;
            values["Jednostka"] = Jednostka?.ID ?? _jednostkaId;
            values["Precyzja"] = _precyzja;
        }

        public override string ToString() => Kod;
    }
}

namespace Soneta.CRM
{
    public sealed class CRMModule
    {
        private CRMModule(Session session)
        {
            Session = session;
            Kontrahenci = new Table<Kontrahent>(session);
            KontaktyOsoby = new Table<KontaktOsoba>(session);
        }

        public Session Session { get; }
        public Table<Kontrahent> Kontrahenci { get; }
        public Table<KontaktOsoba> KontaktyOsoby { get; }

        public static CRMModule GetInstance(Session session) => session.GetModule(s => new CRMModule(s));
    }

    /// <summary>Main address of a contractor (table Adresy, Host = contractor, Typ = 1).</summary>
    public sealed class Adres : Row
    {
        internal Row Host;
        private int _hostId;
        private string _hostType;

        public string KodKraju { get; set; } = "";
        public string Kraj { get; set; } = "";
        public int KodPocztowy { get; set; }
        public string Miejscowosc { get; set; } = "";
        public string Ulica { get; set; } = "";
        public string NrDomu { get; set; } = "";
        public string NrLokalu { get; set; } = "";
        public string Telefon { get; set; } = "";

        protected internal override string TableName => "Adresy";

        protected internal override void Read(IDictionary<string, object> values)
        {
            _hostId = Get<int>(values, "Host");
            _hostType = Get<string>(values, "HostType");
            KodKraju = Get<string>(values, "AdresKodKraju");
            KodPocztowy = Get<int>(values, "AdresKodPocztowy");
            Miejscowosc = Get<string>(values, "AdresMiejscowosc");
            Ulica = Get<string>(values, "AdresUlica");
            NrDomu = Get<string>(values, "AdresNrDomu");
            NrLokalu = Get<string>(values, "AdresNrLokalu");
            Telefon = Get<string>(values, "AdresTelefon");
            Kraj = KodKraju;
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            values["Host"] = Host?.ID ?? _hostId;
            values["HostType"] = Host?.TableName ?? _hostType;
            values["Typ"] = 1;
            values["AdresKodKraju"] = KodKraju ?? "";
            values["AdresKodPocztowy"] = KodPocztowy;
            values["AdresMiejscowosc"] = Miejscowosc ?? "";
            values["AdresUlica"] = Ulica ?? "";
            values["AdresNrDomu"] = NrDomu ?? "";
            values["AdresNrLokalu"] = NrLokalu ?? "";
            values["AdresTelefon"] = Telefon ?? "";
        }
    }

    /// <summary>Contractor (table Kontrahenci) with its main address.</summary>
    public sealed class Kontrahent : Row
    {
        private Adres _adres;

        public Guid Guid { get; set; }
        public string Kod { get; set; }
        public string Nazwa { get; set; }
        public string NIP { get; set; }
        public int Termin { get; set; }
        public MemoText Uwagi { get; set; }

        public Adres Adres
        {
            get
            {
                if (_adres == null)
                {
                    _adres = ID > 0 && Session != null
                        ? Session.SelectAddress(this)
                        : null;
                    if (_adres == null)
                    {
                        _adres = new Adres { Host = this };
                        if (Session != null)
                            Session.AddOwnedRow(_adres);
                    }
                }
                return _adres;
            }
        }

        internal void Adopt(Adres adres)
        {
            _adres = adres;
            adres.Host = this;
        }

        public override void Delete()
        {
            base.Delete();
            if (_adres != null || ID > 0)
                Adres.Delete();
        }

        protected internal override string TableName => "Kontrahenci";

        protected internal override void Read(IDictionary<string, object> values)
        {
            Guid = Get<Guid>(values, "Guid");
            Kod = Get<string>(values, "Kod");
            Nazwa = Get<string>(values, "Nazwa");
            NIP = Get<string>(values, "NIP");
            Termin = Get<int>(values, "Termin");
            Uwagi = (MemoText)Get<string>(values, "Uwagi");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            if (string.IsNullOrEmpty(Kod))
                throw new InvalidOperationException("Kontrahent musi mieć kod.");
            if (Guid == Guid.Empty)
                Guid = Guid.NewGuid();
            values["Guid"] = Guid;
            values["Kod"] = Kod;
            values["Nazwa"] = Nazwa ?? "";
            values["NIP"] = NIP ?? "";
            values["Termin"] = Termin;
            values["Uwagi"] = (string)Uwagi;
        }

        public override string ToString() => Kod;
    }

    /// <summary>Contact person (table KontaktyOsoby).</summary>
    public sealed class KontaktOsoba : Row
    {
        public string Imie { get; set; }
        public string Nazwisko { get; set; }

        protected internal override string TableName => "KontaktyOsoby";

        protected internal override void Read(IDictionary<string, object> values)
        {
            Imie = Get<string>(values, "Imie");
            Nazwisko = Get<string>(values, "Nazwisko");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            values["Imie"] = Imie ?? "";
            values["Nazwisko"] = Nazwisko ?? "";
        }
    }
}

namespace Soneta.Kasa
{
    public enum TypEwidencjiSP
    {
        Kasa = 1,
        Bank = 2,
        Inna = 3,
    }

    public sealed class KasaModule
    {
        private KasaModule(Session session)
        {
            Session = session;
            Platnosci = new Table<Naleznosc>(session);
            SposobyZaplaty = new Table<SposobZaplaty>(session);
            EwidencjeSP = new EwidencjeTable(session);
            Zaplaty = new Table<Wplata>(session);
        }

        public Session Session { get; }
        public Table<Naleznosc> Platnosci { get; }
        public Table<SposobZaplaty> SposobyZaplaty { get; }
        public EwidencjeTable EwidencjeSP { get; }
        public Table<Wplata> Zaplaty { get; }

        public static KasaModule GetInstance(Session session) => session.GetModule(s => new KasaModule(s));

        public sealed class EwidencjeTable : Table<EwidencjaSP>
        {
            internal EwidencjeTable(Session session) : base(session)
            {
                WgNazwy = new EwidencjeWgNazwy(this);
            }

            public EwidencjeWgNazwy WgNazwy { get; }
        }

        public sealed class EwidencjeWgNazwy
        {
            private readonly EwidencjeTable _table;

            internal EwidencjeWgNazwy(EwidencjeTable table)
            {
                _table = table;
            }

            public EwidencjaSP this[string name] => _table.Select("Nazwa", name).FirstOrDefault();
        }
    }

    /// <summary>Payment method (table SposobyZaplaty).</summary>
    public sealed class SposobZaplaty : Row
    {
        public string Nazwa { get; set; }
        internal int EwidencjaId;

        protected internal override string TableName => "SposobyZaplaty";

        protected internal override void Read(IDictionary<string, object> values)
        {
            Nazwa = Get<string>(values, "Nazwa");
            EwidencjaId = Get<int>(values, "EwidencjaSP");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            values["Nazwa"] = Nazwa ?? "";
            values["EwidencjaSP"] = EwidencjaId;
        }
    }

    /// <summary>Cash/bank register (table EwidencjeSP); a register of type Kasa is a Kasa.</summary>
    public class EwidencjaSP : Row
    {
        public string Nazwa { get; set; }
        public TypEwidencjiSP Typ { get; set; }

        protected internal override string TableName => "EwidencjeSP";

        protected internal override void Read(IDictionary<string, object> values)
        {
            Nazwa = Get<string>(values, "Nazwa");
            Typ = Get<TypEwidencjiSP>(values, "Typ");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            values["Nazwa"] = Nazwa ?? "";
            values["Typ"] = (int)Typ;
        }
    }

    public sealed class Kasa : EwidencjaSP
    {
        /// <summary>The open cash report of the day (a new one when none is open).</summary>
        public RaportESP NowyRaport(DokumentHandlowy dokument, DateTime data)
        {
            return new RaportESP(this, data.Date);
        }
    }

    public sealed class RaportESP
    {
        internal RaportESP(EwidencjaSP ewidencja, DateTime data)
        {
            Ewidencja = ewidencja;
            Data = data;
        }

        public EwidencjaSP Ewidencja { get; }
        public DateTime Data { get; }
    }

    /// <summary>Receivable of a document (table Platnosci).</summary>
    public sealed class Naleznosc : Row
    {
        public Naleznosc()
        {
        }

        public Naleznosc(DokumentHandlowy dokument)
        {
            Dokument = dokument ?? throw new ArgumentNullException(nameof(dokument));
            Termin = dokument.Data;
        }

        public DokumentHandlowy Dokument { get; }
        public DoubleCy Kwota { get; set; }
        public DateTime Termin { get; set; }
        public SposobZaplaty SposobZaplaty { get; set; }
        private EwidencjaSP _ewidencja;

        public EwidencjaSP EwidencjaSP
        {
            get { return _ewidencja ?? (SposobZaplaty == null || SposobZaplaty.EwidencjaId == 0 ? null : KasaModule.GetInstance(Session).EwidencjeSP[SposobZaplaty.EwidencjaId]); }
            set { _ewidencja = value; }
        }

        protected internal override string TableName => "Platnosci";

        protected internal override void Read(IDictionary<string, object> values)
        {
            Kwota = new DoubleCy(Get<decimal>(values, "KwotaValue"), Get<string>(values, "KwotaSymbol"));
            Termin = Get<DateTime>(values, "Termin");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            values["Dokument"] = Dokument?.ID ?? 0;
            values["KwotaValue"] = Kwota.Value;
            values["KwotaSymbol"] = Kwota.Symbol;
            values["Termin"] = Termin;
            values["SposobZaplaty"] = SposobZaplaty?.ID ?? 0;
            values["EwidencjaSP"] = EwidencjaSP?.ID ?? 0;
        }
    }

    /// <summary>Cash receipt in a cash report (table Zaplaty).</summary>
    public sealed class Wplata : Row
    {
        public Wplata()
        {
        }

        public Wplata(DokumentHandlowy dokument, RaportESP raport)
        {
            Dokument = dokument;
            Raport = raport ?? throw new ArgumentNullException(nameof(raport));
        }

        public DokumentHandlowy Dokument { get; }
        public RaportESP Raport { get; }
        public object Podmiot { get; set; }
        public SposobZaplaty SposobZaplaty { get; set; }
        public string Opis { get; set; }
        public DoubleCy Kwota { get; set; }

        protected internal override string TableName => "Zaplaty";

        protected internal override void Read(IDictionary<string, object> values)
        {
            Opis = Get<string>(values, "Opis");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            values["Dokument"] = Dokument?.ID ?? 0;
            values["Podmiot"] = (Podmiot as Row)?.ID ?? 0;
            values["SposobZaplaty"] = SposobZaplaty?.ID ?? 0;
            values["Opis"] = Opis ?? "";
            values["KwotaValue"] = Kwota.Value;
            values["KwotaSymbol"] = Kwota.Symbol;
            values["Data"] = Raport?.Data ?? DateTime.Today;
        }
    }
}

namespace Soneta.Zadania
{
    public sealed class ZadaniaModule
    {
        private ZadaniaModule(Session session)
        {
            Session = session;
            Zadania = new Table<Zadanie>(session);
            DefZadan = new Table<DefZadania>(session);
            PriorytetyZadan = new Table<PriorytetZadania>(session);
            StanyZadania = new Table<StanZadania>(session);
            Projekty = new Table<Projekt>(session);
            Urzadzenia = new Table<Urzadzenie>(session);
        }

        public Session Session { get; }
        public Table<Zadanie> Zadania { get; }
        public Table<DefZadania> DefZadan { get; }
        public Table<PriorytetZadania> PriorytetyZadan { get; }
        public Table<StanZadania> StanyZadania { get; }
        public Table<Projekt> Projekty { get; }
        public Table<Urzadzenie> Urzadzenia { get; }

        public static ZadaniaModule GetInstance(Session session) => session.GetModule(s => new ZadaniaModule(s));
    }

    /// <summary>A dictionary row (definition, priority, state, project) read by its ID.</summary>
    public abstract class NamedRow : Row
    {
        public string Nazwa { get; set; }

        protected internal override void Read(IDictionary<string, object> values)
        {
            Nazwa = Get<string>(values, "Nazwa");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            values["Nazwa"] = Nazwa ?? "";
        }

        public override string ToString() => Nazwa;
    }

    public sealed class DefZadania : NamedRow
    {
        protected internal override string TableName => "DefZadan";
    }

    public sealed class PriorytetZadania : NamedRow
    {
        protected internal override string TableName => "PriorytetyZadan";
    }

    public sealed class StanZadania : NamedRow
    {
        protected internal override string TableName => "StanyZadania";
    }

    public sealed class Projekt : NamedRow
    {
        protected internal override string TableName => "Projekty";
    }

    /// <summary>Device (table Urzadzenia).</summary>
    public sealed class Urzadzenie : Row
    {
        private IDictionary<string, object> _values = new Dictionary<string, object>();

        public bool Aktywne { get; set; }

        protected internal override string TableName => "Urzadzenia";

        protected internal override void Read(IDictionary<string, object> values)
        {
            _values = values;
            Aktywne = Get<bool>(values, "Aktywne");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            foreach (var p in _values)
                values[p.Key] = p.Value;
            values["Aktywne"] = Aktywne ? 1 : 0;
        }
    }

    /// <summary>Task (table Zadania).</summary>
    public sealed class Zadanie : Row
    {
        private IDictionary<string, object> _loaded = new Dictionary<string, object>();
        private Zadanie _nadrzedne;
        private bool _nadrzedneSet;

        public DefZadania Definicja { get; set; }

        public Zadanie Nadrzedne
        {
            get
            {
                if (_nadrzedneSet || Session == null)
                    return _nadrzedne;
                int id = Get<int>(_loaded, "Nadrzedne");
                return id == 0 ? null : ZadaniaModule.GetInstance(Session).Zadania[id];
            }
            set { _nadrzedne = value; _nadrzedneSet = true; }
        }

        public string Nazwa { get; set; }
        public string Opis { get; set; }
        public string Uwagi { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public DateTime DataZamkniecia { get; set; }
        public Time CzasZamkniecia { get; set; }
        public PriorytetZadania PriorytetZadania { get; set; }
        public StanZadania StanZadania { get; set; }
        public Operator Prowadzacy { get; set; }
        public Operator Wykonujacy { get; set; }
        public CRM.Kontrahent Kontrahent { get; set; }
        public Projekt Projekt { get; set; }
        public CRM.KontaktOsoba Przedstawiciel { get; set; }

        protected internal override string TableName => "Zadania";

        protected internal override void Read(IDictionary<string, object> values)
        {
            _loaded = values;
            Nazwa = Get<string>(values, "Nazwa");
            Opis = Get<string>(values, "Opis");
            Uwagi = Get<string>(values, "Uwagi");
            Start = Get<DateTime>(values, "DataOd").AddMinutes(Get<int>(values, "CzasOd"));
            End = Get<DateTime>(values, "DataDo").AddMinutes(Get<int>(values, "CzasDo"));
            DataZamkniecia = Get<DateTime>(values, "DataZamkniecia");
            CzasZamkniecia = new Time(0, Get<int>(values, "CzasZamkniecia"));
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            if (Definicja == null && Get<int>(_loaded, "Definicja") == 0)
                throw new InvalidOperationException("Zadanie musi mieć definicję.");
            values["Definicja"] = Definicja?.ID ?? Get<int>(_loaded, "Definicja");
            values["Nadrzedne"] = Nadrzedne?.ID ?? 0;
            values["Nazwa"] = Nazwa ?? "";
            values["Opis"] = Opis ?? "";
            values["Uwagi"] = Uwagi ?? "";
            values["DataOd"] = Start.Date;
            values["CzasOd"] = (int)Start.TimeOfDay.TotalMinutes;
            values["DataDo"] = End.Date;
            values["CzasDo"] = (int)End.TimeOfDay.TotalMinutes;
            values["DataZamkniecia"] = DataZamkniecia;
            values["CzasZamkniecia"] = CzasZamkniecia.TotalMinutes;
            values["PriorytetZadania"] = PriorytetZadania?.ID ?? Get<int>(_loaded, "PriorytetZadania");
            values["StanZadania"] = StanZadania?.ID ?? Get<int>(_loaded, "StanZadania");
            values["Prowadzacy"] = Prowadzacy?.ID;
            values["Wykonujacy"] = Wykonujacy?.ID;
            values["Kontrahent"] = Kontrahent?.ID;
            values["Projekt"] = Projekt?.ID;
            values["Przedstawiciel"] = Przedstawiciel?.ID;
            values["Aktywny"] = 1;
        }
    }
}
