/*
 * Wraps a lined document and its lines for a step-by-step packing flow. The mode is kept in a
 * cookie; it picks the document title and is part of every line's cookie key. The order wrapper
 * exposes only lines that still have a positive quantity to pack, each wrapped as OrderLineData.
 * Each line loads, on first use, the stocks of its article in the device's current store. MoveNext
 * then walks the lot, location and quantity steps, checking the scanned lot and location against
 * those stocks.
 */
using System.Collections.Generic;
using System.Linq;
using Hydra.Core;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Logistyka.Web.Extensions;
using Logistyka.Web.ViewModel;

namespace Logistyka.Web.Models.Order
{
    public abstract class DocumentData
    {
        /// <summary>
        /// Resolves to the cookie name "DocumentDataMode" ("DocumentData" + "Mode").
        /// </summary>
        private const string ModeKey = nameof(DocumentData) + "Mode";

        /// <summary>
        /// Static and cookie-backed, so every instance sees the same mode; Title and each line's
        /// CookieKey read it.
        /// </summary>
        public static DocumentType Mode
        {
            get => CookieHelper.GetValue<DocumentType>(ModeKey);
            set => CookieHelper.SetValue(ModeKey, value);
        }

        public abstract IDocument Document { get; }
        public abstract int DocumentId { get; }
        public abstract List<DocumentLineData> Lines { get; }
        public abstract string Title { get; }
        public abstract bool HideOrdinalNo { get; }
    }


    public class OrderDocumentData : DocumentData
    {
        public readonly ILinedDocument Order;

        public OrderDocumentData(ILinedDocument order)
        {
            Order = order;
        }

        public override IDocument Document => Order;

        public override int DocumentId => Order.Id;

        /// <summary>
        /// Re-queries the order and builds new OrderLineData objects on every read, so state set on
        /// a returned line is not kept on the next read; lines whose GetToPackQty() is zero or
        /// negative are left out.
        /// </summary>
        public override List<DocumentLineData> Lines => Order.Lines.Where(sdl => sdl.GetToPackQty() > 0)
                                                            .Select(sol => new OrderLineData(sol))
                                                            .Cast<DocumentLineData>().ToList();

        public override string Title
        {
            get
            {
                var docNum = $"<span class=\"subcolor\">{Order.Shortcut}</span>";
                // Any other mode value, including the default, falls through to the last title.
                switch (Mode)
                {
                    case DocumentType.Issue:
                        return $"Wydanie zamówienia {docNum}";
                    case DocumentType.Reservation:
                        return $"Rezerwacja zamówienia {docNum}";
                    case DocumentType.MmPwt:
                        return $"MM Pwt {docNum}";
                }
                return $"MM zamówienia {docNum}";
            }
        }

        public override bool HideOrdinalNo => false;
    }


    public abstract class DocumentLineData : StepData
    {
        /// <summary>
        /// Backing cache for Parties, filled on first access.
        /// </summary>
        protected PartData[] _parties;
        public abstract string Description{ get; }
        public abstract IArticle Article { get; }
        public abstract string Um { get; }
        public abstract int DocumentId { get; }
        public abstract string DocumentShortcut { get; }

        /// <summary>
        /// Start as new objects rather than null, so CurrentPart, StepError and MoveNext can read
        /// them before anything is scanned.
        /// </summary>
        public ILot CurrentLot;
        public Location CurrentLocation;
        internal double? CurrentQty;

        protected DocumentLineData(int currentStep) : base(currentStep)
        {
            CurrentLot = new Hydra.Enova.LotGroup();
            CurrentLocation = new Location();
        }

        /// <summary>
        /// Loaded once per line object; each stock is wrapped in a PartData that gets a reference
        /// back to this line.
        /// </summary>
        public PartData[] Parties => _parties ?? (_parties = GetArticleStocks(Article.Id).Select(stock => new PartData(stock, this)).ToArray());
        
        /// <summary>
        /// Only parts whose IsOk is true count toward the packed total.
        /// </summary>
        public double PackedQty => Parties.Where(pr => pr.IsOk).Sum(pr => pr.TakenQty);

        public virtual double ToPackQty => 0;

        /// <summary>
        /// Matches the scanned lot against each stock's Ware; a system location matches any stock
        /// in a system location, any other location matches only by id. Returns null when nothing
        /// matches.
        /// </summary>
        protected PartData CurrentPart => Parties.FirstOrDefault(pr => pr.Stock.Ware == CurrentLot.Shortcut && (CurrentLocation.IsSystem ? pr.Stock.Location.IsSystem : pr.Stock.LocationId == CurrentLocation.Id));

        /// <summary>
        /// Placeholders: {0} line Id, {1} lot shortcut, {2} stock Id, {3} mode; e.g. Id 5, lot
        /// "L1", stock 9, mode Issue gives "OrderLineIssue[5].Lot[L1].Stock[9].".
        /// </summary>
        public const string LineCookieFormat = "OrderLine{3}[{0}].Lot[{1}].Stock[{2}].";

        /// <summary>
        /// Dereferences CurrentPart, so it throws when no part matches the current lot and
        /// location.
        /// </summary>
        public string CookieKey => string.Format(LineCookieFormat, Id, CurrentPart.Lot.Shortcut, CurrentPart.Stock.Id, DocumentData.Mode);
        public virtual int Id { get; set; }

        /// <summary>
        /// Step numbers that CurrentStep moves through; LastStepNo has no prompt or error text.
        /// </summary>
        public const int PartStepNo = 1;
        public const int LocStepNo = 2;
        public const int QtyStepNo = 3;
        public const int LastStepNo = 4;

        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case PartStepNo: return "Zeskanuj kod partii";
                    case LocStepNo: return "Zeskanuj kod lokalizacji";
                    case QtyStepNo: return "Podaj ilość do spakowania";
                }
                return null;
            }
        }

        public override string StepError
        {
            get
            {
                switch (CurrentStep)
                {
                    case PartStepNo: return CurrentLot.IsNew ? "Błędny nr partii" : "Partia nie znajduje się na liście";
                    case LocStepNo: return CurrentLocation.IsNew ? "Błędy kod lokalizacji" : "Towar nie znajduje się w lokalizacji";
                    // A negative quantity gives the "must be greater than zero" text. Otherwise a
                    // quantity above the part's stock gives the location wording, and anything
                    // else gives the to-pack wording; e.g. stock 10 and quantity 12 gives the
                    // location text. A null quantity fails both comparisons and gets the to-pack
                    // wording.
                    case QtyStepNo: return $"Ilość {(CurrentQty < 0 ? "musi być większa od zero" : $"większa niż ilość { (CurrentQty > CurrentPart.Stock.Quantity ? "w lokalizacji" : "do spakowania")}")}";
                }
                return null;
            }
     
        }

        public virtual int OrdinalNo { get; set; }

        /// <summary>
        /// Finds the distinct lot groups that hold this article in the current store, then collects
        /// every stock of the article for each lot group. When there are none, it returns one
        /// placeholder stock whose location shortcut is "Brak".
        /// </summary>
        public IEnumerable<Lorvirix.Manufacture.Location.Stock> GetArticleStocks(int articleId)
        {
            var currentStoreId = DeviceConfig.Current.Store.Id;
            var results = DbObject<Hydra.Enova.Stock>.Where(s => s.ArticleId == articleId && s.StoreId == currentStoreId).Load().Where(s => s.LotGroup != null).Select(s => s.LotGroup.Shortcut).Distinct().SelectMany(ars => ars.GetStocks(false, articleId)).ToArray();

            if (results.Any())
                return results;
            
            return new []{new Lorvirix.Manufacture.Location.Stock{Location = new Location{Shortcut = "Brak"}}};
        }

        /// <summary>
        /// The stock lookup runs before the switch but is used only at the location step. At the
        /// quantity step IsValid is not recomputed, so the step advances on whatever value it
        /// already holds.
        /// </summary>
        public override void MoveNext()
        {
            var stock = Lorvirix.Manufacture.Location.Stock.Get(CurrentLocation, CurrentLot);

            switch (CurrentStep)
            {
                case PartStepNo:
                    var parties = Parties.Where(pr => pr.Stock.Ware == CurrentLot.Shortcut).ToList();
                    var count = parties.Count;
                    IsValid = !CurrentLot.IsNew && count > 0;
                    // With exactly one matching part its location is taken and the step advances
                    // here and again below, so the flow jumps from step 1 to step 3 and skips the
                    // location scan.
                    if (IsValid && count == 1)
                    {
                        CurrentLocation = parties.FirstOrDefault().Stock.Location;
                        CurrentStep++;
                    }
                    break;
                case LocStepNo:
                    // && binds tighter than ||: the step is valid for a system location with a
                    // matching part, or for a known location that has a stock of the scanned lot.
                    IsValid = CurrentLocation.IsSystem && CurrentPart != null || !CurrentLocation.IsNew && stock != null;
                    break;
                    
            }

            if (CurrentStep != LastStepNo && IsValid)
                CurrentStep++;
        }

        /// <summary>
        /// The base returns 0, so a line type that doesn't override this is always dropped by
        /// OrderDocumentData.Lines.
        /// </summary>
        public virtual double GetToPackQty() => 0;
    }
}
