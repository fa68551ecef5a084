/*
 * Models bill-of-materials lines. Each line pairs a BOM line with its component and a list of
 * stock lots. CreateLine sets the component's order quantity from the plan, and a factory then
 * builds a move or usage line. AllocateFifo spreads that quantity over Lots. State reads the
 * result through Qty, ToLow and ToLowStore. Move lines draw on dated lots in the component's
 * store, while usage lines draw on lots already linked to the BOM line through documents.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Business;

namespace Logistyka.Web.Models
{
    public abstract class BomLineBase<T> where T : BomLineBase<T>, IBomLine
    {
        internal readonly BOMLine _bomLine;
        protected readonly Component _component;
        /// <summary>
        /// Both stock figures are computed on first read and then cached, so this object does not
        /// see later stock changes.
        /// </summary>
        private decimal? _workOutputStockQty;
        private decimal? _workInputStockQty;
        private List<LotEx> _lots;

        public abstract string State { get; }

        public BomLineBase(Component component, BOMLine bomLine)
        {
            _component = component;
            _bomLine = bomLine;
        }

        protected BomLineBase() { }

        public int Id { get { return _bomLine.Id; } }

        public Component Component { get { return _component; } }

        public decimal WorkOutputStockQty
        {
            get { return _workOutputStockQty ?? (_workOutputStockQty = _component.GetStock(_component.Store)).Value; }
        }

        public decimal WorkInputStockQty
        {
            get { return _workInputStockQty ?? (_workInputStockQty = GetLinkedLotQty() ?? 0).Value; }
        }

        public decimal Qty { get { return Lots.Sum(l => l.Allocate); } }

        public decimal PlanQty { get { return _bomLine.Quantity; } }

        public bool ToLowStore { get { return WorkOutputStockQty < _component.OrderQty; } }

        public bool ToLow { get { return _component.OrderQty > Qty; } }

        public virtual List<LotEx> Lots
        {
            get
            {
                if (_lots == null)
                {
                    var articleId = _component.ArticleId;
                    var storeId = _component.Store.Id;

                    // Lots of the article are ordered oldest first and limited to those with stock
                    // left, and this order is what makes AllocateFifo first-in first-out.
                    var lotsQuery = LotGroup.Where(li => li.ArticleId == articleId)
                        .GetVector<string>("Numer")
                        .Select(ls => ls.GetOrCreate(_component.Store, articleId))
                        .OrderBy(l => l.Date)
                        .Where(l => l.Available > 0);

                    foreach (var lot in lotsQuery)
                    {
                        // Quantity already put on document lines whose ForeignId is 0 is
                        // subtracted from the lot's available amount.
                        var documentLines = HMDocumentLot.Where(ll => ll.Lot == lot.Shortcut && ll.DocumentLine.ArticleId == lot.ArticleId)
                            .Load()
                            .Where(ll => HmDocumentLine.Where(dl => dl.Id == ll.DocumentLineId).GetScalar<int>("ForeignId") == 0);
                        lot.Available -= documentLines.Sum(ll => ll.Quantity);
                    }

                    // The query is enumerated again here, keeping lots still above zero and
                    // wrapping each in a LotEx bound to this BOM line.
                    _lots = lotsQuery.Where(l => l.Available > 0)
                        .Select(l => new LotEx(l, _bomLine))
                        .ToList();
                }
                return _lots;
            }
            set { _lots = value; }
        }

        public static TLine CreateLine<TLine>(BOMLine bomLine, decimal planQty, Func<Component, BOMLine, TLine> create)
            where TLine : IBomLine, new()
        {
            var component = Component.GetOrCreate(bomLine.ItemId);
            // The material is taken from the store of its BOM line.
            component.Store = bomLine.Store;
            // For example, Quantity 2, planQty 50 and BatchSize 10 give 10, and Scrap 5 makes that
            // 10 + 0.5 = 10.5 before Round(). A BatchSize of 0 makes the decimal division throw
            // DivideByZeroException.
            var quantity = (bomLine.Quantity * planQty) / (decimal)bomLine.BaseBom.BatchSize;
            component.OrderQty = (quantity + ((quantity * bomLine.Scrap) / 100m)).Round();

            return (create(component, bomLine));
        }

        private decimal? GetLinkedLotQty()
        {
            return Convert.ToDecimal(GroupedLots.Select(
                    gl => Lorvirix.Manufacture.Location.WorkInProgress.Models.WorkInProgress.GetLot(gl, ManufactureModule.Settings.DefaultWorkInputStore.Id))
                .Sum(l => l.Available));
        }


        protected IEnumerable<Link<BOMLine, HMDocumentLot>> LinkedLots
        {
            get
            {
                // Keeps links whose parent and child both loaded and whose document line either
                // has the zero ForeignId or belongs to a store document line that is not new.
                return Link<BOMLine, HMDocumentLot>
                    .Where(ll => ll.ParentId == _bomLine.Id)
                    .Load()
                    .Where(ll => ll.Child != null && ll.Parent != null)
                    .Where(ll => ll.Child.DocumentLine.ForeignId == Worm.DbObject.ZeroId || !ll.Child.DocumentLine.StoreDocumentLine.IsNew);
            }
        }

        protected IEnumerable<IGrouping<Tuple<BOMLine, Article, string>, Link<BOMLine, HMDocumentLot>>> GroupedLots
        {
            get
            {
                // Tuple compares its items by value, so links sharing the same BOM line, article
                // and lot shortcut fall into one group.
                return LinkedLots
                    .GroupBy(ll =>
                        new Tuple<BOMLine, Article, string>(ll.Parent, ll.Child.DocumentLine.Article, ll.Child.Lot));
            }
        }

        public void AllocateFifo()
        {
            var quantityToAllocate = _component.OrderQty;
            // Clearing first means that lots past the point where the quantity runs out end at
            // zero rather than keeping earlier values.
            Lots.ForEach(l => l.Allocate = 0);

            foreach (var lot in Lots)
            {
                if (quantityToAllocate <= 0) return;

                var avail = (decimal)lot.Available;
                // With OrderQty 12 and lots of 5 and 10 available, the first lot gets 5 and the
                // second gets 7, and the loop returns before any later lot.
                var allocate = quantityToAllocate > avail ? avail : quantityToAllocate;
                quantityToAllocate -= allocate;
                lot.Allocate = allocate;
            }
        }
    }

    public sealed class MoveBomLine : BomLineBase<MoveBomLine>, IBomLine
    {
        public MoveBomLine() { }
        public MoveBomLine(Component component, BOMLine bomLine) : base(component, bomLine) { }

        /// <summary>
        /// Checks run in order: store stock below the order quantity comes first, then nothing
        /// allocated, then fully allocated, and anything else is partial.
        /// </summary>
        public override string State
        {
            get
            {
                if (ToLowStore) return "empty";
                if (Qty <= 0m) return "uncleared";
                if (!ToLow) return "cleared";
                return "partCleared";
            }
        }
    }

    public sealed class UsageBomLine : BomLineBase<UsageBomLine>, IBomLine
    {
        public UsageBomLine() { }

        public UsageBomLine(Component component, BOMLine bomLine) : base(component, bomLine)
        {
            // The store must change before Lots is read, because the overridden Lots finds lots by
            // _component.Store.Id. The order quantity then becomes all stock available there.
            _component.Store = ManufactureModule.Settings.DefaultWorkInputStore;
            _component.OrderQty = Convert.ToDecimal(Lots.Sum(l => l.Available));
        }

        public override string State
        {
            get
            {
                if (WorkInputStockQty == 0) return "empty";
                if (Qty <= 0m) return "uncleared";
                if (!ToLow) return "cleared";
                return "partCleared";
            }
        }

        public override List<LotEx> Lots
        {
            get
            {
                // This is not cached, so each read builds new LotEx objects, and allocations
                // persist only because LotEx keeps them in user data.
                return GroupedLots.Select(gl => new LotEx(Lorvirix.Manufacture.Location.WorkInProgress.Models.WorkInProgress.GetLot(gl, _component.Store.Id), gl.Key.Item1))
                    .Where(l => l.Available > 0)
                    .ToList();
            }
        }
    }
}
