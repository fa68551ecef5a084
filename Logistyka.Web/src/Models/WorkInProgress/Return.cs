/*
 * LinkedLots gathers, for each input BOM line, the lots its links put in the production store.
 * BomLines keeps only the input lines that have such lots, scales their need to ProductQty and
 * hands those lots to them. Fifo or the user's entries then set each lot's Allocate, and Save
 * reads only the lines with a positive Qty. Both lists are built on first read and cached for the
 * life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;

namespace Logistyka.Web.Models.WorkInProgress
{
    /// <summary>
    /// Returns materials of a schedule's process from the production store to their stores: the
    /// allocated linked lots go on an MM document per target store, and a negative link takes the
    /// returned quantity off the BOM line.
    /// </summary>
    public class Return : Lorvirix.Manufacture.Location.WorkInProgress.Models.WorkInProgress, IAllocate
    {
        private List<MoveBomLine> _bomLines;
        private List<LotEx> _linkedLots;

        public Return() { }

        public Return(Schedule schedule)
        {
            ScheduleId = schedule.Id;
        }

        /// <summary>
        /// Sets the quantity that BomLines scales each line's need to. It must be set before
        /// BomLines is first read, because that list is cached.
        /// </summary>
        public Return(int scheduleId, int bomLineId, decimal productQty)
        {
            ScheduleId = scheduleId;
            BomLineId = bomLineId;
            ProductQty = productQty;
        }

        public int BomLineId { get; set; }

        public decimal ProductQty { get; set; }

        public string Description { get; set; }

        public bool EditPlanQty { get; set; }

        public bool IsClosed { get { return WorkOrder.WorkOrderState == WorkOrderState.Closed; } }

        /// <summary>
        /// The lots in the production store linked with the process's input BOM lines.
        /// </summary>
        public List<LotEx> LinkedLots
        {
            get { return _linkedLots ?? (_linkedLots = GetLinkedLots(RoutingLine.Children.Where(bl => bl.Input))); }
        }

        /// <summary>
        /// Input BOM lines with linked lots, the need scaled to ProductQty and the lots taken from
        /// the production store.
        /// </summary>
        public List<MoveBomLine> BomLines
        {
            get
            {
                if (_bomLines == null)
                {
                    var wipStore = ManufactureModule.Settings.DefaultWorkInputStore;
                    // Input lines whose links leave no available lot are dropped, so they offer
                    // nothing to return.
                    _bomLines = RoutingLine.Children.Where(bl => bl.Input && LinkedLots.Any(l => l.BomLineId == bl.Id))
                        .Select(bl => BomLineBase<MoveBomLine>.CreateLine(bl, ProductQty, (c, b) => new MoveBomLine(c, b)))
                        .ToList();
                    foreach (var line in _bomLines)
                    {
                        // The component's store becomes the production store, because the lots sit
                        // there now. The line's own store stays on _bomLine, and Save groups by
                        // it.
                        line.Component.Store = wipStore;
                        line.Lots = LinkedLots.Where(l => l.BomLineId == line.Id).ToList();
                    }
                }
                return _bomLines;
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

        public Result Save()
        {
            var result = new Result();
            var wipStore = ManufactureModule.Settings.DefaultWorkInputStore;
            var lines = BomLines.Where(bl => bl.Qty > 0).ToList();
            if (!lines.Any())
                return result.AddError("Nie wskazano dostaw do zwrotu.");

            // Groups by the BOM line's own store, not by Component.Store, which BomLines set to
            // the production store. This gives one MM document per target store.
            foreach (var store in lines.GroupBy(bl => bl._bomLine.StoreId))
            {
                var links = new List<Tuple<BOMLine, HMDocumentLot>>();
                // The source is the production store and the target is the line's store, the
                // reverse of Move.
                var doc = Move.CreateDocument(wipStore.Id, store.Key, Description ?? WorkOrder.Shortcut);
                foreach (var line in store)
                {
                    foreach (var lot in line.Lots.Where(l => l.Allocate > 0))
                    {
                        var docLot = Move.AddLine(doc, lot.Article, lot.Shortcut, (double)lot.Allocate);
                        links.Add(Tuple.Create(line._bomLine, docLot));
                    }
                }

                // The document is saved as approved before any link is made. A failure here, or in
                // a link, ends Save with the documents of earlier groups already saved.
                result.Append(HMDocument.SaveStoreDocument(doc, null, DocumentState.Approved));
                if (result.Fail)
                    return result;
                foreach (var link in links)
                {
                    // The negative quantity takes the returned amount off the BOM line's links.
                    // For example, 5 moved in and 2 returned leave links that sum to 3.
                    result.Append(Link.CreateLink(BusinessObject.BOMLine, BusinessObject.HMDocumentLot, link.Item1.Id, link.Item2.Id, -link.Item2.Quantity, doc.Name));
                }
                if (result.Fail)
                    return result;
                result.AddInfo("Zwrócono z magazynu " + wipStore.Shortcut + ": " + string.Join(", ", store.Select(l => $"{l.Component.Shortcut} {l.Qty} {l.Component.Um}")));
            }

            // Clears each line's stored lot entries for this terminal's address, only after every
            // group has succeeded.
            foreach (var line in lines)
                UserData.ClearData(string.Format(LotEx.KeyPrefix, line.Id), Settings.UserHostAddress);
            return result;
        }

        /// <summary>
        /// The lots in the production store that the BOM lines' links stand for, grouped by BOM
        /// line, article and lot; lots with nothing left are skipped.
        /// </summary>
        internal static List<LotEx> GetLinkedLots(IEnumerable<BOMLine> bomLines)
        {
            var storeId = ManufactureModule.Settings.DefaultWorkInputStore?.Id ?? DbObject.ZeroId;
            var lots = new List<LotEx>();
            foreach (var bomLine in bomLines)
            {
                var id = bomLine.Id;
                // Keeps only the links whose document line has the zero foreign id or whose store
                // document line is already saved, so lots on unsaved store documents are not
                // offered.
                var groups = Link<BOMLine, HMDocumentLot>.Where(ll => ll.ParentId == id)
                    .Load()
                    .Where(ll => ll.Child != null && ll.Parent != null)
                    .Where(ll => ll.Child.DocumentLine.ForeignId == DbObject.ZeroId || !ll.Child.DocumentLine.StoreDocumentLine.IsNew)
                    .GroupBy(ll => new Tuple<BOMLine, Hydra.Enova.Article, string>(ll.Parent, ll.Child.DocumentLine.Article, ll.Child.Lot));
                lots.AddRange(groups.Select(gl => new LotEx(GetLot(gl, storeId), bomLine))
                    .Where(l => l.Available > 0));
            }
            return lots;
        }
    }
}
