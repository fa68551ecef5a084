/*
 * Adds quantity to one lot of a BOM line so the line's lots together approach the component's
 * order quantity. The line comes from a model whose type is named by ParentModel and is built by
 * reflection from ScheduleId, BomLineId and PlanQty. The model, the line and its lot list are each
 * created on first access and then cached, so those properties must be set before BomLine, Lots or
 * CurrentLot is first read.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Linq;
using Logistyka.Web.ViewModel;
using Lorvirix.Manufacture.Business;
using Worm;

#endregion

namespace Logistyka.Web.Models
{
    public class AllocateLot
    {
        private IBomLine _bomLine;
        private List<LotEx> _lots;
        private IAllocate _model;

        public IBomLine BomLine
        {
            get { return _bomLine ?? (_bomLine = Model.CurrentLine); }
        }

        public int CurrentLotId { get; set; }

        public int ScheduleId { get; set; }

        public int BomLineId { get; set; }

        public string ParentModel { get; set; }

        public decimal PlanQty { get; set; }

       private IAllocate Model
        {
            get { return _model ?? (_model = CreateModel()); }
        }

        /// <summary>
        /// Returns null when ParentModel resolves to no type or to a type that does not implement
        /// IAllocate.
        /// </summary>
        private IAllocate CreateModel()
        {
            Type modelType = TypeResolver.ResolveType(ParentModel);
            if (modelType == null || !typeof(IAllocate).IsAssignableFrom(modelType))
            {
                return null;
            }
            // The constructor must take (int, int, decimal) arguments. A type name that does not
            // resolve returns null above.
            return Activator.CreateInstance(modelType, ScheduleId, BomLineId, PlanQty) as IAllocate;
        }

        public LotEx CurrentLot
        {
            // Null when no lot in Lots has CurrentLotId; Allocate reads it twice, so a matching
            // lot must exist.
            get { return Lots.FirstOrDefault(l => l.Id == CurrentLotId); }
        }

        public List<LotEx> Lots
        {
            get { return _lots ?? (_lots = BomLine.Lots); }
        }

        public string ReturnUrl { get; set; }

        public void Allocate()
        {
            // The sum includes the current lot's own earlier allocation, which is then
            // topped up.
            decimal alloc = BomLine.Lots.Sum(l=>l.Allocate);
            // Example: OrderQty 100 with lots allocated 30 and 20 leaves 50 to allocate.
            decimal toAlocate = BomLine.Component.OrderQty - alloc;
            if(toAlocate<=decimal.Zero)return;
            // What the current lot can still take. If it has Available 40 and Allocate 20, q is
            // 20, so the smaller value, 20, is added and its Allocate becomes 40.
            decimal q = (decimal) CurrentLot.Available - CurrentLot.Allocate;
            CurrentLot.Allocate += toAlocate > q ? q : toAlocate;
        }
    }
}
