/*
 * Maps warehouse documents (categories 100 to 110) and their lines, which also act as lots. A line
 * can point to its source delivery line through LotId. The remaining quantity of a delivery is its
 * own quantity minus the quantities of the lines that point to it. Most related data (stock,
 * turnovers, lot group, lot) is loaded lazily on first access and then cached. ChangeLot works
 * directly on the enova session rather than through these mappings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Hydra.Core;
using Soneta.Business;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Kasa;
using Soneta.Magazyny;
using Soneta.Towary;
using Worm;


namespace Hydra.Enova
{
    /// <summary>
    /// Dokument magazynowy.
    /// </summary>
    [DbTable("DokHandlowe", condition: "(Kategoria BETWEEN 100 AND 110)")]
    public sealed class StoreDocument : LinedDocument<StoreDocument, StoreDocumentLine>
    {
        /// <summary>
        /// Cache for Lots; it is loaded once and not refreshed.
        /// </summary>
        private DbSet<Stock> _lots;
        /// <summary>
        /// Termin dostawy dokumentu.
        /// </summary>
        [DbField("DostawaTermin")]
        public override DateTime Term { get; set; }
        /// <summary>
        /// Pobiera dokumenty dostawy towaru na którym załadunku nastąpił na tym dokumencie.
        /// </summary>
        public DbSet<Stock> Lots => _lots ?? (_lots = Stock.Where(lot => lot.StoreDocumentId == Id).Load());

        /// <summary>
        /// True only for an incoming document that has a parent relation of type PrzesunięcieDo.
        /// </summary>
        internal bool IsShift()
        {
            return Direction == LotDirection.Przychód && ParentRelations.Get(dr => dr.Type == RelationType.PrzesunięcieDo) != null;
        }
    }

    /// <summary>
    /// Pozycja dokumentu magazynowego.
    /// </summary>
    [DebuggerDisplay("{Article.Shortcut} ({Quantity} {Um})")]
    [DbTable("PozycjeDokHan")]
    public sealed class StoreDocumentLine : DocumentLine<StoreDocument, StoreDocumentLine>, ILot
    {
        /// <summary>
        /// Kierunek pozycji dokumentu magazynowego. 
        /// </summary>
        [DbField("KierunekMagazynu")]
        public LotDirection Direction;
        /// <summary>
        /// Id dostawy na którym załadunku następuje na tej pozycji.
        /// </summary>
        [DbField("Dostawa")]
        public int LotId { get; set; }

        /// <summary>
        /// Cache for Lot, filled from LotId on first access.
        /// </summary>
        private StoreDocumentLine _lot;
        /// <summary>
        /// Pozycja dostawy dla pozycji dokumentu magazynowego
        /// </summary>
        public StoreDocumentLine Lot => _lot ?? (_lot = GetOrCreate(LotId));

        /// <summary>
        /// Id magazynu pozycji dokumentu magazynowego.
        /// </summary>
        public int StoreId { get => Document.StoreId; set { } }

        /// <summary>
        /// Cached result of Available; later changes to lines are not reflected.
        /// </summary>
        private double? _available;

        public double Available
        {
            get
            {
                if (_available != null)
                    return (double)_available;
                // Finds lines whose LotId is this line's Id, that is, issues taken from this
                // delivery.
                var linesLT = Where(lt => lt.LotId == Id);
                // For example, Quantity 10 with linked lines of 3 and 2 gives 5; with no linked
                // lines the full quantity is available.
                return (double)(_available = Quantity - (linesLT.Any() ? linesLT.Sum(lt => lt.Quantity) : 0));
            }
        }

        /// <summary>
        /// These members satisfy ILot by passing through to the owning document.
        /// </summary>
        public string Shortcut => Document.Shortcut;

        public IContractor Supplier => Document.Consignee;

        IArticle ILot.Article => Article;

        public IStore Store => Document.Store;

        /// <summary>
        /// Cache for Turnovers, loaded from this line on first access.
        /// </summary>
        private DbSet<Turnover> turnovers;

        public DbSet<Turnover> Turnovers => turnovers ?? (turnovers = Turnover.Load(this));

        private LotGroup _lotGroup = null;

        /// <summary>
        /// The getter looks the group up by this line on first use; the setter replaces the cached
        /// group.
        /// </summary>
        public LotGroup LotGroup
        {
            get => _lotGroup ?? (_lotGroup = LotGroup.GetByLine(this));
            set => _lotGroup = value;
        }

        public int ParentDocId { get; set; }
        
        private HashSet<Tuple<int, double>> _lotsQty;

        /// <summary>
        /// Created empty on first access and kept on the line.
        /// </summary>
        public HashSet<Tuple<int, double>> LotsQty => _lotsQty ?? (_lotsQty = new HashSet<Tuple<int, double>>());

        public void ChangeLot(string newLot)
        {
            using (var session = EnovaLoader.CreateSession())
            {
                using (var tr = session.Logout(true))
                {
                    var pozycja = HandelModule.GetInstance(session).PozycjeDokHan[Id];
                    var dokument = pozycja.Dokument;
                    // Any state other than Bufor counts as confirmed.
                    var wasConfirmed = dokument.Stan != StanDokumentuHandlowego.Bufor;
                    if (wasConfirmed)
                    {
                        // The document is moved to the buffer before editing its line.
                        dokument.Stan = StanDokumentuHandlowego.Bufor;
                    }

                    var worker = new Soneta.Handel.Dostawy.RelacjaGrupyDostaw.EdycjaWorker()
                    {
                        Pozycja = pozycja,
                        Numer = newLot
                    };

                    // A document that was confirmed is set back to Zatwierdzony before commit.
                    if (wasConfirmed)
                    {
                        dokument.Stan = StanDokumentuHandlowego.Zatwierdzony;
                    }
                    // The transaction is committed before session.Save(), so the edits are part of
                    // what gets saved.
                    tr.Commit();
                }
                session.Save();
            }
        }
    }
}
