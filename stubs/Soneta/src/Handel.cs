// Stand-in for the enova ERP host libraries (Soneta.Handel, Soneta.Handel.Dostawy): trade and store
// documents with their lines, relations and lots. Saving a document gives it the next number of its
// definition, line and document values from quantity x price, and - once approved - moves the stock
// (Zasoby, Obroty) as the lines say.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Handel.Dostawy;
using Soneta.Kasa;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;

namespace Soneta.Handel
{
    public enum StanDokumentuHandlowego
    {
        Bufor = 0,
        Zatwierdzony = 1,
        Zablokowany = 2,
        Anulowany = 3,
        WRealizacji = 4,
    }

    public enum SposobPrzenoszeniaKontrahenta
    {
        KontrahentaIOdbiorce = 0,
        TylkoKontrahenta = 1,
        TylkoOdbiorce = 2,
        Nieprzenoszony = 3,
        PlatnikLubKontrahent = 4,
        KontrahentIOdbiorca = 5,
    }

    [Flags]
    public enum WyborPartiiPrzedmiot
    {
        Brak = 0,
        Pozycja = 1,
        Grupa = 2,
    }

    public enum KierunekMagazynu
    {
        Rozchodowy = -1,
        Brak = 0,
        Przychodowy = 1,
    }

    public enum RodzajPodmiotu
    {
        Krajowy = 0,
        Unijny = 1,
        Eksportowy = 2,
    }

    public sealed class HandelModule
    {
        private HandelModule(Session session)
        {
            Session = session;
            DefDokHandlowych = new DefDokHandlowegoTable(session);
            DokHandlowe = new Table<DokumentHandlowy>(session);
            PozycjeDokHan = new Table<PozycjaDokHandlowego>(session);
            DefRelHandlowych = new Table<DefRelacjiHandlowej>(session);
            RelacjeHandlowe = new Table<RelacjaHandlowa>(session);
            PozRelHandlowej = new Table<PozycjaRelacjiHandlowej>(session);
            RelacjeGrupDostw = new Table<RelacjaGrupyDostaw>(session);
        }

        public Session Session { get; }
        public DefDokHandlowegoTable DefDokHandlowych { get; }
        public Table<DokumentHandlowy> DokHandlowe { get; }
        public Table<PozycjaDokHandlowego> PozycjeDokHan { get; }
        public Table<DefRelacjiHandlowej> DefRelHandlowych { get; }
        public Table<RelacjaHandlowa> RelacjeHandlowe { get; }
        public Table<PozycjaRelacjiHandlowej> PozRelHandlowej { get; }
        public Table<RelacjaGrupyDostaw> RelacjeGrupDostw { get; }
        public MagazynyModule Magazyny => MagazynyModule.GetInstance(Session);
        public TowaryModule Towary => TowaryModule.GetInstance(Session);

        public static HandelModule GetInstance(Session session) => session.GetModule(s => new HandelModule(s));

        public sealed class DefDokHandlowegoTable : Table<DefDokHandlowego>
        {
            internal DefDokHandlowegoTable(Session session) : base(session)
            {
            }

            public DefDokHandlowego WgSymbolu(string symbol) => Select("Symbol", symbol).FirstOrDefault();
        }
    }

    public sealed class UstawieniaWskazaniePartii
    {
        public WyborPartiiPrzedmiot Przedmiot { get; set; }
    }

    /// <summary>Definition of a document (table DefDokHandlowych).</summary>
    public sealed class DefDokHandlowego : Row
    {
        public DefDokHandlowego()
        {
            UstawieniaWskazaniePartii = new UstawieniaWskazaniePartii();
        }

        public Guid Guid { get; set; }
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public int Kategoria { get; set; }

        /// <summary>Pattern of the full number: {Symbol}, {Numer}, {Rok}, {Miesiac}, {Magazyn}.</summary>
        public string NumeracjaWzor { get; set; }

        public KierunekMagazynu KierunekMagazynu { get; set; }
        public bool Fiskalizowany { get; set; }
        public string FiltrKontrahentaCondition { get; set; }
        public string FiltrTowaruCondition { get; set; }
        public UstawieniaWskazaniePartii UstawieniaWskazaniePartii { get; }

        protected internal override string TableName => "DefDokHandlowych";

        protected internal override void Read(IDictionary<string, object> values)
        {
            Guid = Get<Guid>(values, "Guid");
            Symbol = Get<string>(values, "Symbol");
            Nazwa = Get<string>(values, "Nazwa");
            Kategoria = Get<int>(values, "Kategoria");
            NumeracjaWzor = Get<string>(values, "NumeracjaWzor");
            KierunekMagazynu = Get<KierunekMagazynu>(values, "KierunekMagazynu");
            Fiskalizowany = Get<bool>(values, "Fiskalizowany");
            UstawieniaWskazaniePartii.Przedmiot = Get<WyborPartiiPrzedmiot>(values, "UstawieniaWskazaniePartiiOpcje");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            if (Guid == Guid.Empty)
                Guid = Guid.NewGuid();
            values["Guid"] = Guid;
            values["Symbol"] = Symbol ?? "";
            values["Kod"] = Symbol ?? "";
            values["Nazwa"] = Nazwa ?? Symbol ?? "";
            values["Kategoria"] = Kategoria;
            values["NumeracjaWzor"] = NumeracjaWzor ?? "";
            values["KierunekMagazynu"] = (int)KierunekMagazynu;
            values["Fiskalizowany"] = Fiskalizowany ? 1 : 0;
            values["UstawieniaWskazaniePartiiOpcje"] = (int)UstawieniaWskazaniePartii.Przedmiot;
        }

        /// <summary>Full number made from the pattern (default "{Symbol} {Numer}/{Rok}").</summary>
        internal string FormatNumber(int number, DateTime date, Magazyn store)
        {
            string pattern = string.IsNullOrEmpty(NumeracjaWzor) ? "{Symbol} {Numer}/{Rok}" : NumeracjaWzor;
            return pattern.Replace("{Symbol}", Symbol ?? "")
                .Replace("{Numer}", number.ToString(CultureInfo.InvariantCulture))
                .Replace("{Rok}", date.Year.ToString(CultureInfo.InvariantCulture))
                .Replace("{Miesiac}", date.Month.ToString("00", CultureInfo.InvariantCulture))
                .Replace("{Magazyn}", store?.Symbol ?? "");
        }

        public override string ToString() => Symbol;
    }

    public sealed class ZachowanieRelacji
    {
        public SposobPrzenoszeniaKontrahenta Kontrahent { get; set; }
    }

    /// <summary>Definition of a relation between documents (table DefRelHandlowych).</summary>
    public sealed class DefRelacjiHandlowej : Row
    {
        public DefRelacjiHandlowej()
        {
            Zachowanie = new ZachowanieRelacji();
        }

        public int Typ { get; set; }
        public ZachowanieRelacji Zachowanie { get; }

        protected internal override string TableName => "DefRelHandlowych";

        protected internal override void Read(IDictionary<string, object> values)
        {
            Typ = Get<int>(values, "Typ");
            Zachowanie.Kontrahent = Get<SposobPrzenoszeniaKontrahenta>(values, "ZachowanieKontrahent");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            values["Typ"] = Typ;
            values["ZachowanieKontrahent"] = (int)Zachowanie.Kontrahent;
        }

        /// <summary>Relates the child document to its parent.</summary>
        public RelacjaHandlowa UtwórzRelacje(DokumentHandlowy parent, DokumentHandlowy child)
        {
            if (parent == null || child == null)
                throw new ArgumentNullException(parent == null ? nameof(parent) : nameof(child));
            var rel = new RelacjaHandlowa { Definicja = this, Nadrzedny = parent, Podrzedny = child, Typ = Typ };
            HandelModule.GetInstance(child.Session).RelacjeHandlowe.AddRow(rel);
            child.Relacje.Add(rel);
            return rel;
        }

        public void KopiujDaty(DokumentHandlowy parent, DokumentHandlowy child)
        {
            child.Data = parent.Data;
            child.DataOperacji = parent.DataOperacji;
        }
    }

    /// <summary>Relation between two documents (table RelacjeHandlowe).</summary>
    public sealed class RelacjaHandlowa : Row
    {
        private int _nadrzednyId, _podrzednyId, _definicjaId;
        private DokumentHandlowy _nadrzedny, _podrzedny;

        public DefRelacjiHandlowej Definicja { get; set; }
        public int Typ { get; set; }

        public DokumentHandlowy Nadrzedny
        {
            get { return _nadrzedny ?? (_nadrzedny = HandelModule.GetInstance(Session).DokHandlowe[_nadrzednyId]); }
            set { _nadrzedny = value; }
        }

        public DokumentHandlowy Podrzedny
        {
            get { return _podrzedny ?? (_podrzedny = HandelModule.GetInstance(Session).DokHandlowe[_podrzednyId]); }
            set { _podrzedny = value; }
        }

        protected internal override string TableName => "RelacjeHandlowe";

        protected internal override void Read(IDictionary<string, object> values)
        {
            _nadrzednyId = Get<int>(values, "Nadrzedny");
            _podrzednyId = Get<int>(values, "Podrzedny");
            _definicjaId = Get<int>(values, "Definicja");
            Typ = Get<int>(values, "Typ");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            values["Nadrzedny"] = _nadrzedny?.ID ?? _nadrzednyId;
            values["Podrzedny"] = _podrzedny?.ID ?? _podrzednyId;
            values["Definicja"] = Definicja?.ID ?? _definicjaId;
            values["Typ"] = Typ;
            values["Rozliczenie"] = 0;
        }
    }

    /// <summary>Relation between lines of two related documents (table PozRelHandlowej).</summary>
    public sealed class PozycjaRelacjiHandlowej : Row
    {
        private readonly RelacjaHandlowa _relacja;
        private readonly PozycjaDokHandlowego _nadrzedna, _podrzedna;
        private Quantity _ilosc;
        private Dictionary<string, object> _values;

        public PozycjaRelacjiHandlowej()
        {
        }

        public PozycjaRelacjiHandlowej(RelacjaHandlowa relacja, PozycjaDokHandlowego parent, PozycjaDokHandlowego child, bool copy)
        {
            _relacja = relacja ?? throw new ArgumentNullException(nameof(relacja));
            _nadrzedna = parent;
            _podrzedna = child;
        }

        public void Ustaw(Quantity ilosc, bool magazynowa)
        {
            _ilosc = ilosc;
        }

        protected internal override string TableName => "PozRelHandlowej";

        protected internal override void Read(IDictionary<string, object> values)
        {
            _values = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            if (_relacja == null)
            {
                foreach (var p in _values)
                    values[p.Key] = p.Value;
                return;
            }
            values["Relacja"] = _relacja.ID;
            values["NadrzednyDok"] = _nadrzedna.Dokument.ID;
            values["PodrzednyDok"] = _podrzedna.Dokument.ID;
            values["NadrzednaIdent"] = _nadrzedna.Ident;
            values["PodrzednaIdent"] = _podrzedna.Ident;
            var ilosc = _ilosc.Symbol == null ? _podrzedna.Ilosc : _ilosc;
            values["IloscValue"] = ilosc.Value;
            values["IloscSymbol"] = ilosc.Symbol;
            values["IloscMagazynuValue"] = ilosc.Value;
            values["IloscMagazynuSymbol"] = ilosc.Symbol;
        }
    }

    public sealed class DaneKontrahenta
    {
        public RodzajPodmiotu RodzajPodmiotu { get; set; }
    }

    public sealed class DokumentEwidencji
    {
        private readonly DokumentHandlowy _doc;

        internal DokumentEwidencji(DokumentHandlowy doc)
        {
            _doc = doc;
        }

        public decimal Wartosc { get; private set; }

        public void OdswiezWartosc()
        {
            Wartosc = _doc.Pozycje.Sum(p => p.SumaBrutto);
        }
    }

    public sealed class PlatnosciDokumentu
    {
        private readonly DokumentHandlowy _doc;

        internal PlatnosciDokumentu(DokumentHandlowy doc)
        {
            _doc = doc;
        }

        /// <summary>The next payment of the document not handed out yet (null when none).</summary>
        public object GetNext()
        {
            return _doc.Session == null ? null : KasaModule.GetInstance(_doc.Session).Platnosci.OfType<Naleznosc>().FirstOrDefault(n => n.Dokument == _doc);
        }
    }

    /// <summary>Trade or store document (table DokHandlowe).</summary>
    public sealed class DokumentHandlowy : Row
    {
        private int _definicjaId, _magazynId, _magazynDoId, _kontrahentId;
        private DefDokHandlowego _definicja;
        private Magazyn _magazyn, _magazynDo;
        private Kontrahent _kontrahent;
        private StanDokumentuHandlowego _stan;
        private StanDokumentuHandlowego _stanZapisany;
        private List<PozycjaDokHandlowego> _pozycje;
        internal readonly List<RelacjaHandlowa> Relacje = new List<RelacjaHandlowa>();

        public DokumentHandlowy()
        {
            Data = DateTime.Today;
            DataOperacji = DateTime.Today;
            DaneKontrahenta = new DaneKontrahenta();
            Platnosci = new PlatnosciDokumentu(this);
        }

        public Guid Guid { get; set; }
        public string NumerPelny { get; private set; }
        public int NumerNumer { get; private set; }
        public string Opis { get; set; }
        public DateTime Data { get; set; }
        public DateTime DataOperacji { get; set; }
        public string SymbolKasy { get; private set; }
        public DaneKontrahenta DaneKontrahenta { get; }
        public PlatnosciDokumentu Platnosci { get; }
        public DokumentHandlowy RezerwacjaWSesji { get; internal set; }
        public DokumentHandlowy Poprawiajacy { get; set; }
        public decimal SumaNetto { get; private set; }
        public decimal SumaVat { get; private set; }
        public decimal SumaBrutto => SumaNetto + SumaVat;

        public DefDokHandlowego Definicja
        {
            get { return _definicja ?? (_definicjaId == 0 ? null : _definicja = HandelModule.GetInstance(Session).DefDokHandlowych[_definicjaId]); }
            set { Edit(); _definicja = value; }
        }

        public Magazyn Magazyn
        {
            get { return _magazyn ?? (_magazynId == 0 ? null : _magazyn = MagazynyModule.GetInstance(Session).Magazyny[_magazynId]); }
            set { Edit(); _magazyn = value; }
        }

        public Magazyn MagazynDo
        {
            get { return _magazynDo ?? (_magazynDoId == 0 ? null : _magazynDo = MagazynyModule.GetInstance(Session).Magazyny[_magazynDoId]); }
            set { Edit(); _magazynDo = value; }
        }

        public Kontrahent Kontrahent
        {
            get { return _kontrahent ?? (_kontrahentId == 0 ? null : _kontrahent = CRMModule.GetInstance(Session).Kontrahenci[_kontrahentId]); }
            set { Edit(); _kontrahent = value; }
        }

        public StanDokumentuHandlowego Stan
        {
            get { return _stan; }
            set { Session?.CheckEdit(); _stan = value; }
        }

        public KierunekMagazynu KierunekMagazynu => Definicja?.KierunekMagazynu ?? KierunekMagazynu.Brak;

        public IEnumerable<RelacjaHandlowa> NadrzedneRelacje
        {
            get
            {
                if (ID <= 0 || Session == null)
                    return Relacje.ToList();
                return HandelModule.GetInstance(Session).RelacjeHandlowe.Select("Podrzedny", ID).Union(Relacje).ToList();
            }
        }

        /// <summary>Lines of the document in their order.</summary>
        public IEnumerable<PozycjaDokHandlowego> Pozycje => Lines;

        internal List<PozycjaDokHandlowego> Lines
        {
            get
            {
                if (_pozycje == null)
                {
                    _pozycje = ID > 0 && Session != null
                        ? HandelModule.GetInstance(Session).PozycjeDokHan.Select("Dokument", ID).Where(p => p.Dokument == this).OrderBy(p => p.Lp).ToList()
                        : new List<PozycjaDokHandlowego>();
                }
                return _pozycje;
            }
        }

        public IEnumerable<DokumentEwidencji> DokumentyEwidencji => new[] { new DokumentEwidencji(this) };

        public void SetSymbolKasy(string symbol)
        {
            Edit();
            SymbolKasy = symbol;
        }

        private void Edit()
        {
            if (Session != null)
                Session.CheckEdit();
            if (Session != null && _stanZapisany != StanDokumentuHandlowego.Bufor && _stan != StanDokumentuHandlowego.Bufor && ID > 0)
                throw new InvalidOperationException($"Dokument {NumerPelny} jest zatwierdzony i nie może być zmieniany.");
        }

        internal void EditLines()
        {
            if (Session != null && ID > 0 && _stan != StanDokumentuHandlowego.Bufor)
                throw new InvalidOperationException($"Dokument {NumerPelny} jest zatwierdzony i nie może być zmieniany.");
        }

        public override void Delete()
        {
            if (_stanZapisany != StanDokumentuHandlowego.Bufor)
                throw new InvalidOperationException($"Nie można usunąć zatwierdzonego dokumentu {NumerPelny}.");
            foreach (var line in Lines.ToList())
                line.Delete();
            base.Delete();
        }

        protected internal override string TableName => "DokHandlowe";

        protected internal override void Read(IDictionary<string, object> values)
        {
            Guid = Get<Guid>(values, "Guid");
            _definicjaId = Get<int>(values, "Definicja");
            _magazynId = Get<int>(values, "Magazyn");
            _magazynDoId = Get<int>(values, "MagazynDo");
            _kontrahentId = Get<int>(values, "Kontrahent");
            NumerPelny = Get<string>(values, "NumerPelny");
            NumerNumer = Get<int>(values, "NumerNumer");
            Opis = Get<string>(values, "Opis");
            Data = Get<DateTime>(values, "Data");
            DataOperacji = Get<DateTime>(values, "DataOperacji");
            SymbolKasy = Get<string>(values, "SymbolKasy");
            SumaNetto = Get<decimal>(values, "SumaNetto");
            SumaVat = Get<decimal>(values, "SumaVat");
            _stan = _stanZapisany = Get<StanDokumentuHandlowego>(values, "Stan");
        }

        protected internal override void OnSaving()
        {
            if (Definicja == null)
                throw new InvalidOperationException("Dokument nie ma definicji.");
            if (Magazyn == null && Definicja.KierunekMagazynu != KierunekMagazynu.Brak)
                throw new InvalidOperationException("Dokument magazynowy nie ma magazynu.");
            foreach (var line in Lines)
                line.Calculate();
            SumaNetto = Lines.Where(l => !l.IsDeleted).Sum(l => l.SumaNetto);
            SumaVat = Lines.Where(l => !l.IsDeleted).Sum(l => l.SumaVat);
            if (ID <= 0 && NumerNumer == 0)
            {
                // next number of the definition's counter in the document's year
                var last = Session.Database.Query("SELECT MAX(NumerNumer) AS N FROM DokHandlowe WHERE Definicja = @p0 AND YEAR(Data) = @p1",
                    Definicja.ID, Data.Year).FirstOrDefault();
                object n;
                NumerNumer = (last != null && last.TryGetValue("N", out n) && n != null ? Convert.ToInt32(n) : 0) + 1;
                NumerPelny = Definicja.FormatNumber(NumerNumer, Data, Magazyn);
            }
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            if (Guid == Guid.Empty)
                Guid = Guid.NewGuid();
            values["Guid"] = Guid;
            values["Definicja"] = Definicja?.ID ?? _definicjaId;
            values["Kategoria"] = Definicja?.Kategoria ?? 0;
            values["KierunekMagazynu"] = (int)KierunekMagazynu;
            values["TypPartii"] = KierunekMagazynu == KierunekMagazynu.Brak ? 0 : 1;
            values["Magazyn"] = Magazyn?.ID ?? 0;
            values["MagazynDo"] = MagazynDo?.ID ?? 0;
            values["Kontrahent"] = Kontrahent?.ID ?? 0;
            values["Odbiorca"] = Kontrahent?.ID ?? 0;
            values["NumerPelny"] = NumerPelny ?? "";
            values["NumerNumer"] = NumerNumer;
            values["NumerSymbol"] = Definicja?.Symbol ?? "";
            values["Opis"] = Opis ?? "";
            values["Data"] = Data;
            values["DataOperacji"] = DataOperacji;
            values["SymbolKasy"] = SymbolKasy ?? "";
            values["SumaNetto"] = SumaNetto;
            values["SumaVat"] = SumaVat;
            values["SumaBrutto"] = SumaBrutto;
            // This stub always writes the gross total's currency as PLN, whatever currency the
            // line prices carry. enova itself also keeps documents in foreign currencies.
            values["BruttoCySymbol"] = "PLN";
            values["Stan"] = (int)_stan;
        }

        /// <summary>After all rows of the session are written: stock moves on approval.</summary>
        protected internal override void OnSaved()
        {
            if (_stanZapisany == _stan)
                return;
            var wasApproved = _stanZapisany == StanDokumentuHandlowego.Zatwierdzony;
            var isApproved = _stan == StanDokumentuHandlowego.Zatwierdzony;
            _stanZapisany = _stan;
            if (wasApproved == isApproved)
                return;
            Session.AfterWrite(() =>
            {
                if (isApproved)
                    StockMoves.Apply(this);
                else
                    StockMoves.Revert(this);
            });
        }

        internal void SetSums(decimal netto, decimal vat)
        {
            SumaNetto = netto;
            SumaVat = vat;
        }

        public override string ToString() => NumerPelny;
    }

    /// <summary>Line of a document (table PozycjeDokHan).</summary>
    public sealed class PozycjaDokHandlowego : Row
    {
        private int _dokumentId, _towarId, _dostawaId;
        private DokumentHandlowy _dokument;
        private Towar _towar;
        private PozycjaDokHandlowego _dostawa;
        private Quantity _ilosc;
        private DoubleCy _cena;
        private Percent _rabat;
        internal readonly List<RelacjaGrupyDostaw> Partie = new List<RelacjaGrupyDostaw>();

        public PozycjaDokHandlowego()
        {
        }

        public PozycjaDokHandlowego(DokumentHandlowy dokument)
        {
            _dokument = dokument ?? throw new ArgumentNullException(nameof(dokument));
            dokument.EditLines();
            dokument.Lines.Add(this);
            Lp = dokument.Lines.Count;
            Ident = dokument.Lines.Max(l => l.Ident) + 1;
            Data = dokument.Data;
        }

        public Guid Guid { get; set; }
        public int Ident { get; private set; }
        public int Lp { get; private set; }
        public string Nazwa { get; set; }
        public DateTime Data { get; set; }
        public decimal SumaNetto { get; internal set; }
        public decimal SumaVat { get; internal set; }
        public decimal SumaBrutto => SumaNetto + SumaVat;
        public bool LiczWgDostawy { get; set; }

        public DokumentHandlowy Dokument => _dokument ?? (_dokument = HandelModule.GetInstance(Session).DokHandlowe[_dokumentId]);

        public Towar Towar
        {
            get { return _towar ?? (_towarId == 0 ? null : _towar = TowaryModule.GetInstance(Session).Towary[_towarId]); }
            set
            {
                Edit();
                _towar = value;
                Nazwa = value?.Nazwa;
                if (_ilosc.Symbol == null && value != null)
                    _ilosc = new Quantity(0, value.JednostkaSymbol);
            }
        }

        public Quantity Ilosc
        {
            get { return _ilosc; }
            set { Edit(); _ilosc = value; }
        }

        public DoubleCy Cena
        {
            get { return _cena; }
            set { Edit(); _cena = value; }
        }

        public Percent Rabat
        {
            get { return _rabat; }
            set { Edit(); _rabat = value; }
        }

        /// <summary>Line of the delivery (lot) the goods are taken from.</summary>
        public PozycjaDokHandlowego Dostawa
        {
            get { return _dostawa ?? (_dostawaId == 0 ? null : _dostawa = HandelModule.GetInstance(Session).PozycjeDokHan[_dostawaId]); }
            set { Edit(); _dostawa = value; _dostawaId = value?.ID ?? 0; }
        }

        public IEnumerable<RelacjaGrupyDostaw> RelacjePartii
        {
            get
            {
                if (ID <= 0 || Session == null)
                    return Partie.ToList();
                return HandelModule.GetInstance(Session).RelacjeGrupDostw.Select("Pozycja", ID).Union(Partie).ToList();
            }
        }

        /// <summary>Copies the article, quantity and price of a parent line.</summary>
        public void KopiujZ(PozycjaDokHandlowego source)
        {
            Edit();
            _towar = source.Towar;
            Nazwa = source.Nazwa;
            _ilosc = source.Ilosc;
            _cena = source.Cena;
            _rabat = source.Rabat;
        }

        private void Edit()
        {
            if (Session != null)
                Session.CheckEdit();
            _dokument?.EditLines();
        }

        public override void Delete()
        {
            Edit();
            base.Delete();
        }

        /// <summary>Value from quantity x price less the discount (fraction).</summary>
        internal void Calculate()
        {
            // a saved line without a price keeps the value of the lots it took
            if (_cena.Value == 0 && ID > 0)
                return;
            SumaNetto = Math.Round((decimal)_ilosc.Value * _cena.Value * (1 - _rabat.Value), 2);
            // This stub always sets a line's VAT to zero, so every line and document total has
            // gross equal to net. enova itself works out VAT from the line's VAT rate.
            SumaVat = 0;
        }

        protected internal override string TableName => "PozycjeDokHan";

        protected internal override void Read(IDictionary<string, object> values)
        {
            Guid = Get<Guid>(values, "Guid");
            _dokumentId = Get<int>(values, "Dokument");
            _towarId = Get<int>(values, "Towar");
            _dostawaId = Get<int>(values, "Dostawa");
            Ident = Get<int>(values, "Ident");
            Lp = Get<int>(values, "Lp");
            Nazwa = Get<string>(values, "Nazwa");
            Data = Get<DateTime>(values, "Data");
            _ilosc = new Quantity(Get<double>(values, "IloscValue"), Get<string>(values, "IloscSymbol"));
            _cena = new DoubleCy(Get<decimal>(values, "CenaValue"), Get<string>(values, "CenaSymbol"));
            _rabat = new Percent(Get<decimal>(values, "Rabat"));
            SumaNetto = Get<decimal>(values, "SumaNetto");
            SumaVat = Get<decimal>(values, "SumaVat");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            if (Guid == Guid.Empty)
                Guid = Guid.NewGuid();
            values["Guid"] = Guid;
            values["Dokument"] = Dokument?.ID ?? _dokumentId;
            values["Ident"] = Ident;
            values["Lp"] = Lp;
            values["Nazwa"] = Nazwa ?? "";
            values["Towar"] = Towar?.ID ?? 0;
            values["IloscValue"] = _ilosc.Value;
            values["IloscSymbol"] = _ilosc.Symbol ?? "";
            values["IloscMagazynuValue"] = _ilosc.Value;
            values["IloscMagazynuSymbol"] = _ilosc.Symbol ?? "";
            values["CenaValue"] = _cena.Value;
            values["CenaSymbol"] = _cena.Symbol ?? "PLN";
            values["Rabat"] = _rabat.Value;
            values["SumaNetto"] = SumaNetto;
            values["SumaVat"] = SumaVat;
            values["SumaBrutto"] = SumaBrutto;
            values["Data"] = Data;
            values["KierunekMagazynu"] = (int)(Dokument?.KierunekMagazynu ?? KierunekMagazynu.Brak);
            values["Dostawa"] = Dostawa?.ID ?? 0;
            values["WspolczynnikNum"] = 1;
            values["WspolczynnikDen"] = 1;
        }

        public override string ToString() => Nazwa;
    }

    /// <summary>Stock moves of an approved document (Zasoby: lots on hand, Obroty: what was taken from which lot).</summary>
    internal static class StockMoves
    {
        internal static void Apply(DokumentHandlowy doc)
        {
            var db = doc.Session.Database;
            var period = CurrentPeriod(doc);
            bool shift = doc.Definicja.Kategoria == 106;
            var direction = shift ? KierunekMagazynu.Rozchodowy : doc.KierunekMagazynu;
            if (direction == KierunekMagazynu.Brak)
                return;
            decimal netto = 0;
            foreach (var line in doc.Lines.Where(l => !l.IsDeleted && l.Towar != null))
            {
                int? lot = line.RelacjePartii.Select(r => r.Partia?.ID).FirstOrDefault(id => id > 0);
                if (direction == KierunekMagazynu.Przychodowy)
                {
                    AddLot(db, period, doc, doc.Magazyn, line, line.Ilosc.Value, line.SumaNetto, lot, doc.ID, line.Ident, doc.Data);
                }
                else
                {
                    decimal value = Take(db, period, doc, line, lot, shift);
                    if (line.Cena.Value == 0)
                    {
                        // outgo without a price is valued at the lots it took
                        line.SumaNetto = value;
                        db.Execute("UPDATE PozycjeDokHan SET SumaNetto = @p0, SumaBrutto = @p0 WHERE ID = @p1", value, line.ID);
                    }
                }
                netto += line.SumaNetto;
            }
            doc.SetSums(netto, doc.SumaVat);
            db.Execute("UPDATE DokHandlowe SET SumaNetto = @p0, SumaBrutto = @p1 WHERE ID = @p2", netto, netto + doc.SumaVat, doc.ID);
        }

        private static int CurrentPeriod(DokumentHandlowy doc)
        {
            var row = doc.Session.Database.Query("SELECT ID FROM OkresyMag WHERE Zamkniety = 0 ORDER BY ID").FirstOrDefault();
            if (row == null)
                throw new InvalidOperationException("Brak otwartego okresu magazynowego.");
            return Convert.ToInt32(row["ID"]);
        }

        private static void AddLot(Soneta.Business.App.Database db, int period, DokumentHandlowy doc, Magazyn store, PozycjaDokHandlowego line, double qty, decimal value,
                                   int? lot, int lotDoc, int lotIdent, DateTime lotDate)
        {
            db.InsertRow("Zasoby", new Dictionary<string, object>
            {
                { "Towar", line.Towar.ID }, { "Magazyn", store.ID }, { "Okres", period },
                { "IloscValue", qty }, { "IloscSymbol", line.Ilosc.Symbol }, { "IloscRezerwowanaValue", 0 }, { "Kierunek", 1 },
                { "PartiaDokument", lotDoc }, { "PartiaPozycjaIdent", lotIdent }, { "PartiaData", lotDate.Date }, { "PartiaCzas", 0 },
                { "PartiaWartosc", value }, { "PartiaTyp", 1 }, { "PartiaPartiaTowaru", lot },
                { "PartiaKontrahentPartii", doc.Kontrahent?.ID ?? 0 }, { "Guid", Guid.NewGuid() }
            });
        }

        /// <summary>Takes the line's quantity from the lots on hand: the delivery line or lot group given, else first in first out.</summary>
        private static decimal Take(Soneta.Business.App.Database db, int period, DokumentHandlowy doc, PozycjaDokHandlowego line, int? lot, bool shift)
        {
            var lots = db.Query("SELECT * FROM Zasoby WHERE Towar = @p0 AND Magazyn = @p1 AND Okres = @p2 AND Kierunek = 1 AND IloscValue > 0 ORDER BY PartiaData, ID",
                line.Towar.ID, doc.Magazyn.ID, period);
            if (line.Dostawa != null)
                lots = lots.Where(z => Convert.ToInt32(z["PartiaDokument"]) == line.Dostawa.Dokument.ID
                                       && Convert.ToInt32(z["PartiaPozycjaIdent"]) == line.Dostawa.Ident).ToList();
            else if (lot != null)
                lots = lots.Where(z => z["PartiaPartiaTowaru"] != null && Convert.ToInt32(z["PartiaPartiaTowaru"]) == lot).ToList();
            double need = line.Ilosc.Value;
            decimal value = 0;
            foreach (var z in lots)
            {
                if (need <= 1e-9)
                    break;
                double have = Convert.ToDouble(z["IloscValue"]);
                double take = Math.Min(have, need);
                decimal lotValue = Convert.ToDecimal(z["PartiaWartosc"]);
                decimal takeValue = Math.Round(have <= 0 ? 0 : lotValue * (decimal)(take / have), 2);
                int zid = Convert.ToInt32(z["ID"]);
                if (have - take <= 1e-9)
                    db.Execute("DELETE FROM Zasoby WHERE ID = @p0", zid);
                else
                    db.Execute("UPDATE Zasoby SET IloscValue = @p0, PartiaWartosc = @p1 WHERE ID = @p2", have - take, lotValue - takeValue, zid);
                int lotDoc = Convert.ToInt32(z["PartiaDokument"]), lotIdent = Convert.ToInt32(z["PartiaPozycjaIdent"]);
                int? lotGroup = z["PartiaPartiaTowaru"] == null ? (int?)null : Convert.ToInt32(z["PartiaPartiaTowaru"]);
                db.InsertRow("Obroty", new Dictionary<string, object>
                {
                    { "Magazyn", doc.Magazyn.ID }, { "Towar", line.Towar.ID }, { "IloscValue", take }, { "IloscSymbol", line.Ilosc.Symbol },
                    { "PrzychodDokument", lotDoc }, { "PrzychodPozycjaIdent", lotIdent }, { "PrzychodWartosc", takeValue },
                    { "RozchodDokument", doc.ID }, { "RozchodPozycjaIdent", line.Ident }, { "RozchodWartosc", takeValue },
                    { "PrzychodPartiaTowaru", lotGroup ?? 0 }, { "Korekta", 0 }, { "Stornowany", 0 }
                });
                if (shift)
                {
                    if (doc.MagazynDo == null)
                        throw new InvalidOperationException("Dokument MM nie ma magazynu docelowego.");
                    // the lot moves to the target store keeping its delivery
                    AddLot(db, period, doc, doc.MagazynDo, line, take, takeValue, lotGroup, lotDoc, lotIdent, Convert.ToDateTime(z["PartiaData"]));
                }
                need -= take;
                value += takeValue;
            }
            if (need > 1e-9)
                throw new InvalidOperationException(
                    $"Brak wystarczającej ilości towaru '{line.Towar.Kod}' w magazynie {doc.Magazyn.Symbol} (brakuje {need.ToString(CultureInfo.InvariantCulture)} {line.Ilosc.Symbol}).");
            return value;
        }

        /// <summary>Undoes the stock moves of a document taken back to the buffer.</summary>
        internal static void Revert(DokumentHandlowy doc)
        {
            var db = doc.Session.Database;
            var used = db.Query("SELECT * FROM Obroty WHERE PrzychodDokument = @p0", doc.ID);
            if (doc.KierunekMagazynu == KierunekMagazynu.Przychodowy && used.Any())
                throw new InvalidOperationException($"Z dostaw dokumentu {doc.NumerPelny} wydano już towar.");
            var period = CurrentPeriod(doc);
            foreach (var o in db.Query("SELECT * FROM Obroty WHERE RozchodDokument = @p0", doc.ID))
            {
                var line = doc.Lines.First(l => l.Ident == Convert.ToInt32(o["RozchodPozycjaIdent"]));
                if (doc.Definicja.Kategoria == 106)
                    db.Execute("DELETE FROM Zasoby WHERE Magazyn = @p0 AND PartiaDokument = @p1 AND PartiaPozycjaIdent = @p2 AND Towar = @p3",
                        doc.MagazynDo.ID, o["PrzychodDokument"], o["PrzychodPozycjaIdent"], o["Towar"]);
                int? lotGroup = o["PrzychodPartiaTowaru"] == null || Convert.ToInt32(o["PrzychodPartiaTowaru"]) == 0 ? (int?)null : Convert.ToInt32(o["PrzychodPartiaTowaru"]);
                var lotDate = db.Query("SELECT Data FROM DokHandlowe WHERE ID = @p0", o["PrzychodDokument"]).Select(r => Convert.ToDateTime(r["Data"])).FirstOrDefault();
                AddLot(db, period, doc, doc.Magazyn, line, Convert.ToDouble(o["IloscValue"]), Convert.ToDecimal(o["PrzychodWartosc"]), lotGroup,
                    Convert.ToInt32(o["PrzychodDokument"]), Convert.ToInt32(o["PrzychodPozycjaIdent"]), lotDate);
            }
            db.Execute("DELETE FROM Obroty WHERE RozchodDokument = @p0", doc.ID);
            db.Execute("DELETE FROM Zasoby WHERE PartiaDokument = @p0 AND Magazyn = @p1", doc.ID, doc.Magazyn.ID);
        }
    }
}

namespace Soneta.Handel.Dostawy
{
    /// <summary>Lot group of a line (table RelacjeGrupDostw).</summary>
    public sealed class RelacjaGrupyDostaw : Row
    {
        private PozycjaDokHandlowego _pozycja;
        private int _pozycjaId, _partiaId;
        private GrupaDostaw _partia;

        public RelacjaGrupyDostaw()
        {
        }

        public RelacjaGrupyDostaw(PozycjaDokHandlowego pozycja)
        {
            _pozycja = pozycja ?? throw new ArgumentNullException(nameof(pozycja));
            pozycja.Partie.Add(this);
        }

        public PozycjaDokHandlowego Pozycja => _pozycja ?? (_pozycja = HandelModule.GetInstance(Session).PozycjeDokHan[_pozycjaId]);

        public GrupaDostaw Partia
        {
            get { return _partia ?? (_partiaId == 0 ? null : _partia = MagazynyModule.GetInstance(Session).GrupyDostaw[_partiaId]); }
            set { _partia = value; }
        }

        public Quantity Ilosc { get; set; }

        protected internal override string TableName => "RelacjeGrupDostw";

        protected internal override void Read(IDictionary<string, object> values)
        {
            _pozycjaId = Get<int>(values, "Pozycja");
            _partiaId = Get<int>(values, "Partia");
            Ilosc = new Quantity(Get<double>(values, "IloscValue"), "");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            values["Pozycja"] = Pozycja.ID;
            values["Partia"] = Partia?.ID ?? _partiaId;
            values["Kierunek"] = (int)Pozycja.Dokument.KierunekMagazynu;
            values["IloscValue"] = Ilosc.Value;
        }

        /// <summary>Sets the lot (group) of a line by its number; a new number makes a new lot group of the article.</summary>
        public sealed class EdycjaWorker
        {
            private PozycjaDokHandlowego _pozycja;

            public PozycjaDokHandlowego Pozycja
            {
                get { return _pozycja; }
                set { _pozycja = value; }
            }

            public string Numer
            {
                get { return _pozycja?.RelacjePartii.Select(r => r.Partia?.Numer).FirstOrDefault(); }
                set
                {
                    if (_pozycja == null)
                        throw new InvalidOperationException("Nie wskazano pozycji dokumentu.");
                    var session = _pozycja.Session;
                    var magazyny = MagazynyModule.GetInstance(session);
                    var handel = HandelModule.GetInstance(session);
                    foreach (var old in _pozycja.RelacjePartii.ToList())
                    {
                        if (old.ID > 0)
                            old.Delete();
                        _pozycja.Partie.Remove(old);
                    }
                    if (string.IsNullOrEmpty(value))
                        return;
                    var grupa = magazyny.GrupyDostaw.WgNumer[value, _pozycja.Towar];
                    if (grupa == null)
                    {
                        grupa = new GrupaDostaw { Numer = value, Towar = _pozycja.Towar };
                        magazyny.GrupyDostaw.AddRow(grupa);
                    }
                    var rel = new RelacjaGrupyDostaw(_pozycja) { Partia = grupa, Ilosc = _pozycja.Ilosc };
                    handel.RelacjeGrupDostw.AddRow(rel);
                }
            }
        }
    }

    /// <summary>Choice of deliveries for an outgo line.</summary>
    public sealed class DostawaWorker
    {
        private readonly Context _context;
        private readonly PozycjaDokHandlowego[] _pozycje;

        public DostawaWorker(Context context, PozycjaDokHandlowego[] pozycje)
        {
            _context = context;
            _pozycje = pozycje;
        }

        public PozycjaDokHandlowego Pozycja { get; set; }

        /// <summary>Lots on hand of the line's article in the document's store.</summary>
        public IEnumerable<Zasob> Zasoby
        {
            get
            {
                var magazyny = MagazynyModule.GetInstance(Pozycja.Session);
                return magazyny.Zasoby.Where(z => z.Towar?.ID == Pozycja.Towar?.ID && z.Magazyn?.ID == Pozycja.Dokument.Magazyn?.ID && z.Ilosc > 0).ToList();
            }
        }

        /// <summary>Splits the line into lines per chosen lot (the lots chosen in the context).</summary>
        public object WybierzDostawe()
        {
            return new QueryContextInformation(new Action(() =>
            {
                var chosen = _context == null ? new List<Soneta.Magazyny.Dostawy.DostawaWorker>() : _context.Chosen();
                var pozycja = Pozycja;
                bool first = true;
                foreach (var d in chosen)
                {
                    var line = first ? pozycja : new PozycjaDokHandlowego(pozycja.Dokument);
                    if (!first)
                    {
                        HandelModule.GetInstance(pozycja.Session).PozycjeDokHan.AddRow(line);
                        line.KopiujZ(pozycja);
                    }
                    line.Dostawa = d.Zasob.Partia.Pozycja;
                    line.Ilosc = new Quantity(d.Ilość, pozycja.Ilosc.Symbol);
                    first = false;
                }
            }));
        }
    }
}
