/*
 * Maps three archive tables (lot groups, turnovers and lot-group relations) to objects and works
 * out lot quantities in a requested unit of measure. A LotGroup loads its relations on demand, and
 * from them its accepted input document lines, which then supply Date, Store and Quantity. Its
 * stock rows supply Available. The static AllowNotAccepted flag is shared by every instance and
 * changes acceptance in both LotGroup and LotGroupsRel. Most derived values are cached on first
 * read and kept for the object's lifetime unless a setter overwrites them.
 */
using Hydra.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using Worm;

namespace Hydra.Enova
{
    [DebuggerDisplay("{" + nameof(Shortcut) + "} {" + nameof(Article) + "." + nameof(Article.Shortcut) + "}")]
    [DbTable("GrupyDostaw", Flags = TableFlags.Archive)]
    public sealed class LotGroup : EnovaObject<LotGroup>, ILot, IStock
    {
        /// <summary>
        /// Process-wide switch: when true, IsAccepted returns true without reading relations, and
        /// LotGroupsRel.IsAccepted accepts Magazynowy documents whatever their state.
        /// </summary>
        public static bool AllowNotAccepted;
        [DbField("Numer")]
        public string Shortcut { get; set; }
        [DbField("Towar")]
        public int ArticleId { get; set; }
        public int StoreId { get; set; }
        public IContractor Supplier { get; private set; }

        private DateTime? _date;
        /// <summary>
        /// The earliest input-line date, or default(DateTime) when there are none; that default is
        /// cached too, so later reads do not query again.
        /// </summary>
        public DateTime Date { get => _date ??= InputLinesCommand.Any() ? InputLinesCommand.Min(s => s.Date) : default; set => _date = value; }

        private IStore _store;
        /// <summary>
        /// Takes the store of whichever line Get() returns, and yields null when Get() returns no
        /// line.
        /// </summary>
        public IStore Store { get => _store ?? (_store = InputLinesCommand.Get()?.Store); set => _store = value; }

        private IArticle _article;
        /// <summary>
        /// Setting null stores ZeroId in ArticleId so the id and the cached object stay in step.
        /// </summary>
        public IArticle Article { get => _article ?? (_article = Hydra.Enova.Article.Get(ArticleId)); set { ArticleId = value?.Id ?? ZeroId; _article = value; } }

        private DbSet<Stock> _stock;
        public DbSet<Stock> Stocks { get => _stock ?? (_stock = StocksCommand.Load()); }
        /// <summary>
        /// Builds a fresh query on each read; the cast lets the nullable LotGroupId column compare
        /// with Id.
        /// </summary>
        public IDbObjectCommand<Stock> StocksCommand { get => Stock.Where(s => s.ArticleId == ArticleId && s.LotGroupId == (int?)Id); }
        private double? _quantity;
        public double Quantity
        {
            // Sums raw line quantities in each line's own unit, skipping shift documents, so lines
            // held in different units are added unconverted.
            get => _quantity ??= InputLinesCommand.Where(dl => dl.Direction == LotDirection.Przychód).Load().Where(dl => !dl.Document.IsShift()).Sum(dl => dl.Quantity); set => _quantity = value;
        }

        private IDbObjectCommand<StoreDocumentLine> _inputDocumentLines;
        /// <summary>
        /// Built from Przychód relations accepted for this group's Article, so a relation whose
        /// line has another article drops out; cached once created.
        /// </summary>
        public IDbObjectCommand<StoreDocumentLine> InputLinesCommand => _inputDocumentLines ??= StoreDocumentLine.WhereIn(dl => dl.Id, Relations.Where(r => r.Direction == LotDirection.Przychód && r.IsAccepted(Article)).Select(r => r.DocumentLineId));

        public bool IsAccepted
        {
            get
            {
                // All() is true on an empty set, so a group with no Przychód Magazynowy relations
                // counts as accepted.
                if (!AllowNotAccepted)
                    return Relations.Where(r => r.Direction == LotDirection.Przychód && r.DocumentLotType == Enova.LotType.Magazynowy).All(r => r.IsAccepted(Article));

                return true;
            }
        }

        private double? _available;
        /// <summary>
        /// Plain sum of stock quantities without unit conversion, and 0 when Stocks is null.
        /// </summary>
        public double Available { get => _available ??= Stocks?.Sum(s => s.Quantity) ?? 0d; set => _available = value; }
        private DbSet<LotGroupsRel> _relations;
        public DbSet<LotGroupsRel> Relations { get => _relations ?? (_relations = LotGroupsRel.Load(this)); }
        public string Barcode => Hydra.Enova.Barcode.Get(EnovaObjectName, Id);

        /// <summary>
        /// A line rate of 1/1 is treated as unset and replaced by the article's rate for
        /// umShortcut.
        /// </summary>
        public static (int num, int den) GetRate(IEnovaDocumentLine docLine, string umShortcut)
        {
            (int num, int den) result = (docLine.RateNum, docLine.RateDen);

            if (result.den == 1 && result.num == 1)
            {
                var rate = GetArticleUmRate(docLine.Article, umShortcut);
                result = (rate.Numerator, rate.Denominator);
            }

            return result;
        }

        public double GetAvailable(string destUm, int? storeId = default)
        {
            IEnumerable<Stock> stocks = Stocks.AsEnumerable();
            // Without a storeId, every stock row of the group is summed.
            if (storeId != null)
                stocks = Stocks.Where(st => st.StoreId == storeId);

            // Each stock is converted with its source line's rate: the line unit decides the
            // direction and the stock's own unit decides whether conversion is needed.
            return stocks.Sum(stock => GetQuantity(GetRate(stock.Line, destUm), destUm, stock.Line.Um, stock.Um, stock.Available));
        }

        public double GetQuantity(string destUm, int? storeId = default)
        {
            var inputLinesCommand = InputLinesCommand;
            if (storeId != null)
            {
                inputLinesCommand = InputLinesCommand.Where(il => il.Document.StoreId == storeId);
            }
            // Converts and sums the group's input lines, excluding shift documents, optionally
            // limited to documents in one store.
            return inputLinesCommand.Load().Where(dl => !dl.Document.IsShift()).Sum(docLine => GetQuantity(GetRate(docLine, destUm), destUm, docLine.Um, docLine.Um, docLine.Quantity));
        }

        /// <summary>
        /// Worked example: rate (3,2), lineUm B, destUm A, currUm B and quantity 4 give num 3 and
        /// den 2, so the result is 6. When lineUm equals destUm, the two parts swap. The zero check
        /// runs before the same-unit shortcut, so a zero rate part yields 0 even when no conversion
        /// is needed, and a quantity outside decimal range throws OverflowException on the cast.
        /// </summary>
        private static double GetQuantity((int num, int den) rate, string destUm, string lineUm, string currUm, double quantity)
        {
            bool isLineUamEquals = lineUm == destUm;
            (int numerator, int denominator) = rate;
            int num = isLineUamEquals ? denominator : numerator;
            int den = isLineUamEquals ? numerator : denominator;

            if (den == 0)
                return 0d;

            if (currUm == destUm)
                return quantity;
            return Convert.ToDouble((decimal)quantity * num / den);
        }

        public static ArticleUmRate GetArticleUmRate(Article article, string um)
        {
            // The article's base unit always maps to 1/1. Otherwise the first rate whose BaseUm
            // matches is used, or else an empty rate.
            if (article.Um == um)
                return new ArticleUmRate { Numerator = 1, Denominator = 1 };
            return article.UmRates.FirstOrDefault(r => r.BaseUm.Shortcut == um) ?? new ArticleUmRate();
        }

        public static LotGroup Get(string shortcut, Article article = null)
        {
            var where = LotGroup.Where(lg => lg.Shortcut == shortcut);
            // The article filter matters because the same shortcut can belong to groups of
            // different articles.
            if (article != null)
                where = where.Where(lg => lg.ArticleId == article.Id);
            return where.Get();
        }

        public static LotGroup GetOrCreate(string shortcut, Article article = null)
        {
            var result = Get(shortcut, article);
            // The new object is only constructed here; nothing in this method stores it.
            if (result == null)
                result = new LotGroup() { Shortcut = shortcut, Article = article };
            return result;
        }

        public static LotGroup GetByLine(StoreDocumentLine line)
            => LotGroupsRel.GetByLine(line)?.LotGroup;

        public double CalcQuantity(int quantity, string inputUm, string outUm)
        {
            // Both totals load all input lines again.
            var baseQuantity = GetQuantity(outUm);
            var quantityInMass = GetQuantity(inputUm);
            if (quantityInMass == 0)
                return 0d;

            // Example: 12 in outUm and 4 in inputUm with quantity 2 gives 12/4*2 = 6; a zero
            // inputUm total returns 0 rather than dividing.
            return baseQuantity / quantityInMass * quantity;
        }

        public static IEnumerable<LotGroup> Load(Article article, IStore store)
            => LotGroup.Where(lg => lg.ArticleId == article.Id).Load().Where(lg => lg.StocksCommand.Any(s => s.StoreId == store.Id));

        public Result SaveFeaturesOnly(SessionCredential credential, Dictionary<string, object> features)
            => SaveFeaturesOnly(credential, enova => Soneta.Magazyny.MagazynyModule.GetInstance(enova.Session).GrupyDostaw[Id], features);
    }

    [DbTable("Obroty", Flags = TableFlags.Archive)]
    public sealed class Turnover : DbObject<Turnover>
    {
        [DbField("Magazyn")]
        public int StoreId { get; set; }
        [DbField("Towar")]
        public int ArticleId { get; set; }
        [DbField("IloscValue")]
        public double Quantity { get; set; }
        [DbField("IloscSymbol")]
        public string Um { get; set; }
        [DbField("PrzychodDokument")]
        public int InDocumentId { get; set; }
        [DbField("PrzychodPozycjaIdent")]
        public int InDocumentLineNr { get; set; }
        [DbField("PrzychodWartosc")]
        public decimal InputValue { get; set; }
        [DbField("RozchodDokument")]
        public int OutDocumentId { get; set; }
        [DbField("RozchodPozycjaIdent")]
        public int OutDocumentLineNr { get; set; }
        [DbField("RozchodWartosc")]
        public decimal OutputValue { get; set; }
        [DbField("PrzychodPartiaTowaru")]
        public int InLotGroupId { get; set; }

        [DbField("Korekta")]
        public TurnoverState CorrectionState { get; set; }
        [DbField("Stornowany")]
        public int RelatedId { get; set; }

        private Turnover related;
        /// <summary>
        /// Finds the turnover whose RelatedId points back to this one; a null result is not cached,
        /// so each read queries again until a match exists.
        /// </summary>
        public Turnover Related => related = related ?? Turnover.Get(o => o.RelatedId == Id);
        public decimal Margin => OutputValue - InputValue;

        private StoreDocumentLine outputLine;
        /// <summary>
        /// An output line is identified by its document id plus line number, not by a line id.
        /// </summary>
        public StoreDocumentLine OutputLine => outputLine ??= StoreDocumentLine.Get(l => l.DocumentId == OutDocumentId && l.LineNr == OutDocumentLineNr);

        private StoreDocumentLine inputLine;
        public StoreDocumentLine InputLine => inputLine ??= StoreDocumentLine.Get(l => l.DocumentId == InDocumentId && l.LineNr == InDocumentLineNr);

        public static DbSet<Turnover> Load(LotGroup lotGroup) => Turnover.Where(lgi => lgi.InLotGroupId == lotGroup.Id).Load();

        /// <summary>
        /// The line's direction chooses whether to match the input-side or the output-side document
        /// columns.
        /// </summary>
        public static DbSet<Turnover> Load(StoreDocumentLine storeLine) => storeLine.Direction == LotDirection.Przychód ? Where(t => t.InDocumentId == storeLine.DocumentId && t.InDocumentLineNr == storeLine.LineNr).Load() : Where(t => t.OutDocumentId == storeLine.DocumentId && t.OutDocumentLineNr == storeLine.LineNr).Load();
    }

    [DbTable("RelacjeGrupDostw", Flags = TableFlags.Archive)]
    public sealed class LotGroupsRel : EnovaObject<LotGroupsRel>
    {
        [DbField("Pozycja")]
        public int DocumentLineId { get; set; }
        [DbField("Partia")]
        public int LotGroupId { get; set; }
        [DbField("Kierunek")]
        public LotDirection Direction { get; set; }
        [DbField("IloscValue")]
        public double Quantity { get; set; }
        /// <summary>
        /// These three values are read through subqueries that join the relation's Pozycja to the
        /// document line and its document.
        /// </summary>
        [DbField("", nameof(LotType), "(SELECT DH.TypPartii FROM DokHandlowe DH JOIN PozycjeDokHan PDH ON PDH.Dokument = DH.ID AND PDH.Id = RelacjeGrupDostw.Pozycja)")]
        public LotType DocumentLotType { get; set; }
        [DbField("", nameof(DocumentState), "(SELECT DH.Stan FROM DokHandlowe DH JOIN PozycjeDokHan PDH ON PDH.Dokument = DH.ID AND PDH.Id = RelacjeGrupDostw.Pozycja)")]
        public DocumentState DocumentState { get; set; }
        [DbField("", nameof(LineArticleId), "(SELECT PDH.Towar FROM PozycjeDokHan PDH WHERE PDH.Id = RelacjeGrupDostw.Pozycja)")]
        public int LineArticleId { get; set; }

        private LotGroup _lotGroup;
        /// <summary>
        /// Setting null stores ZeroId, keeping LotGroupId consistent with the cached object.
        /// </summary>
        public LotGroup LotGroup { get => _lotGroup ?? (_lotGroup = LotGroup.Get(LotGroupId)); set { _lotGroup = value; LotGroupId = _lotGroup?.Id ?? ZeroId; } }

        private StoreDocumentLine _storeDocumentLine;
        public StoreDocumentLine StoreDocumentLine { get => _storeDocumentLine ?? (_storeDocumentLine = StoreDocumentLine.Get(DocumentLineId)); set { _storeDocumentLine = value; DocumentLineId = _storeDocumentLine?.Id ?? ZeroId; } }
        public bool IsAccepted(IArticle article)
        {
            //artykuł musi się zgadzać
            if (article != null && LineArticleId != article.Id)
                return false;

            var docState = DocumentState;
            var lotType = DocumentLotType;
            // && binds tighter than ||: accepted when the type is Magazynowy and
            // (AllowNotAccepted, Approved or Locked), or when the state is InProcess and the type
            // is Zarezerwowany. For example, InProcess with Magazynowy is rejected unless
            // AllowNotAccepted is set.
            switch ((LotGroup.AllowNotAccepted || docState == DocumentState.Approved || docState == DocumentState.Locked) && lotType == Enova.LotType.Magazynowy || docState == DocumentState.InProcess && lotType == Enova.LotType.Zarezerwowany)
            {
                case true: return true;
            }
            return false;
        }

        public static LotGroupsRel GetByLine(StoreDocumentLine line)
            => LotGroupsRel.Get(lgr => lgr.DocumentLineId == line.Id);

        public static LotGroupsRel GetByGroup(LotGroup group)
            => LotGroupsRel.Get(lgr => lgr.LotGroupId == group.Id);

        public static DbSet<LotGroupsRel> Load(LotGroup lotGroup)
            => LotGroupsRel.Where(lgr => lgr.LotGroupId == lotGroup.Id).Load();
    }
}
