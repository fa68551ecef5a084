using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Lorvirix.Manufacture.Location;
using Location = Lorvirix.Manufacture.Location.Location;
using Stock = Lorvirix.Manufacture.Location.Stock;
using Worm;
using Worm.Ui.Core;
using BusinessObject = Lorvirix.Manufacture.Business.BusinessObject;

namespace Logistyka.Web.Models.WorkInProgress
{
    /// <summary>
    /// Moves the materials of a schedule's process from their stores to the production store
    /// (MM to Pwt): the lots allocated on each BOM line leave their locations, go on an MM
    /// document per source store, and each document lot is linked with its BOM line.
    /// </summary>
    public class Move : Lorvirix.Manufacture.Location.WorkInProgress.Models.WorkInProgress, IAllocate
    {
        private List<MoveBomLine> _bomLines;

        public Move() { }

        public Move(Schedule schedule)
        {
            ScheduleId = schedule.Id;
        }

        public Move(int scheduleId, int bomLineId, decimal planQty)
        {
            ScheduleId = scheduleId;
            BomLineId = bomLineId;
            PlanQty = planQty;
        }

        public int BomLineId { get; set; }

        public decimal PlanQty { get; set; }

        public string Description { get; set; }

        public bool EditPlanQty { get; set; }

        public bool IsClosed { get { return WorkOrder.WorkOrderState == WorkOrderState.Closed; } }

        /// <summary>
        /// The input BOM lines of the process, each needing its quantity scaled to PlanQty.
        /// </summary>
        public List<MoveBomLine> BomLines
        {
            get
            {
                return _bomLines ?? (_bomLines = RoutingLine.Children.Where(bl => bl.Input)
                           .Select(bl => BomLineBase<MoveBomLine>.CreateLine(bl, PlanQty, (c, b) => new MoveBomLine(c, b)))
                           .ToList());
            }
        }

        public IBomLine CurrentLine
        {
            get { return BomLines.FirstOrDefault(bl => bl.Id == BomLineId); }
        }

        public void Fifo()
        {
            CurrentLine.AllocateFifo();
        }

        /// <summary>
        /// Nothing to move is an error; a line moved short of its need, or off it by more than
        /// the allowed deviation, is a warning.
        /// </summary>
        public Result Validate()
        {
            var result = new Result();
            if (!BomLines.Any(bl => bl.Qty > 0))
                return result.AddError("Nie wskazano dostaw do przeniesienia.");

            var deviation = Settings.Instance.MovePermissibleDeviation;
            foreach (var line in BomLines.Where(bl => bl.Qty > 0))
            {
                var need = line.Component.OrderQty;
                if (line.ToLow)
                    result.AddWarning($"Ilość przenoszona {line.Component.Shortcut} ({line.Qty}) jest mniejsza od wymaganej ({need})");
                else if (need > 0 && (line.Qty - need) * 100m / need > deviation)
                    result.AddWarning($"Ilość przenoszona {line.Component.Shortcut} ({line.Qty}) przekracza wymaganą ({need}) o więcej niż {deviation}%");
            }
            return result;
        }

        public Result Save()
        {
            var result = new Result();
            var wipStore = ManufactureModule.Settings.DefaultWorkInputStore;
            if (wipStore == null)
                return result.AddError("Nie ustawiono magazynu produkcji w toku.");

            var lines = BomLines.Where(bl => bl.Qty > 0).ToList();
            foreach (var store in lines.GroupBy(bl => bl.Component.Store.Id))
            {
                var links = new List<Tuple<BOMLine, HMDocumentLot>>();
                var doc = CreateDocument(store.Key, wipStore.Id, Description ?? WorkOrder.Shortcut);
                foreach (var line in store)
                {
                    foreach (var lot in line.Lots.Where(l => l.Allocate > 0))
                    {
                        var docLot = AddLine(doc, lot.Article, lot.Shortcut, (double)lot.Allocate);
                        links.Add(Tuple.Create(line._bomLine, docLot));
                        result.Append(TakeFromLocations(lot, store.Key, (double)lot.Allocate));
                    }
                }
                if (result.Fail)
                    return result;

                result.Append(HMDocument.SaveStoreDocument(doc, null, Lorvirix.Manufacture.Business.DocumentState.Approved));
                if (result.Fail)
                    return result;
                foreach (var link in links)
                {
                    result.Append(Link.CreateLink(BusinessObject.BOMLine, BusinessObject.HMDocumentLot, link.Item1.Id, link.Item2.Id, link.Item2.Quantity, doc.Name));
                }
                if (result.Fail)
                    return result;
                result.AddInfo($"Przeniesiono na magazyn {wipStore.Shortcut}: " + string.Join(", ", store.Select(l => $"{l.Component.Shortcut} {l.Qty} {l.Component.Um}")));
            }

            foreach (var line in lines)
                UserData.ClearData(string.Format(LotEx.KeyPrefix, line.Id), Settings.UserHostAddress);
            return result;
        }

        /// <summary>
        /// The moved quantity leaves the locations of the source store that hold the lot, the
        /// fullest first; a lot kept in no location moves by the document alone.
        /// </summary>
        private static Result TakeFromLocations(LotEx lot, int storeId, double quantity)
        {
            var result = new Result();
            var articleId = lot.Article.Id;
            var shortcut = lot.Shortcut;
            var stocks = DbObject<Stock>.Where(s => s.ArticleId == articleId && s.Ware == shortcut && s.Quantity > 0)
                .Load()
                .Where(s => s.Location != null && s.Location.StoreId == storeId)
                .OrderByDescending(s => s.Quantity);
            foreach (var stock in stocks)
            {
                if (quantity <= 0)
                    break;
                var take = Math.Min(quantity, stock.Quantity);
                result.Append(Location.Move(stock.Location, null, stock.Lot, take));
                quantity -= take;
            }
            return result;
        }

        /// <summary>
        /// A new MM document from the store to the target store (an MM keeps its target in
        /// ContractorId).
        /// </summary>
        internal static HMDocument CreateDocument(int storeId, int targetStoreId, string description)
        {
            return new HMDocument
            {
                Name = "MM",
                StoreId = storeId,
                ContractorId = targetStoreId,
                DocumentKind = HMDocumentKind.Warehouse,
                Date = Factory.DbNow,
                Description = description
            };
        }

        internal static HMDocumentLot AddLine(HMDocument doc, Article article, string lotShortcut, double quantity)
        {
            var line = new HmDocumentLine
            {
                ArticleId = article.Id,
                Shortcut = article.Shortcut,
                Description = article.Name,
                Um = article.Um,
                Quantity = quantity
            };
            var docLot = new HMDocumentLot { State = ObjectState.New, Shortcut = article.Shortcut, Lot = lotShortcut, Quantity = quantity };
            line.Lots.Add(docLot);
            doc.Lines.Add(line);
            return docLot;
        }
    }
}
