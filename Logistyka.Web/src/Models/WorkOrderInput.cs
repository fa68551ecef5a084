/*
 * Records inputs or scrap for the input BOM lines of a work order. For each line with a taken
 * quantity, Save creates one issue, with the amount as issue quantity or scrap quantity according
 * to Type. It attaches lot issues for the taken stocks, saves against the WIP store, and clears
 * stored per-line session data only when every save succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Controllers;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;
using Worm.Ui.Core;

namespace Logistyka.Web.Models
{
    public class WorkOrderInput : WorkOrderInputBase
    {
        public WorkOrderInput()
        {
        }

        public WorkOrderInput(string documentType, InputIssueType type) : base(documentType)
        {
            this.Type = type;
        }

        public InputIssueType Type { get; set; }

        /// <summary>
        /// Builds new BomLineIssue objects on every read: lines with something left to issue come
        /// first, then the rest by shortcut.
        /// </summary>
        public override List<BomLineIssue> BomLines
        {
            get
            {
                var lines = this.WorkOrder.BomLines.Where(l => l.Input).Select(bl=> new BomLineIssue
                {
                    BomLineId = bl.Id,
                    WorkOrderId = this.WorkOrderId,
                    Type = this.Type
                }).OrderByDescending(bl => bl.ToIssueQty > 0).ThenBy(bl => bl.Shortcut).ToList();
                return lines;
            }
        }

        public override Worm.Result Save()
        {
            var result = new Result();
            foreach (var bomLine in BomLines.Where(bl => bl.TakenQty > 0))
            {
                var qty = Convert.ToDecimal(bomLine.TakenQty);
                var store = WorkOrderDataBase.PwtStore;
                // The BOM line's store is set to the WIP store before the issue is created from
                // it, and the issue's store is set again before saving.
                bomLine.BomLine.Store = store;
                var workOrderIssue =  this.Type == InputIssueType.Input ? WorkOrder.CreateIssue(bomLine.BomLine, qty, 0) : WorkOrder.CreateIssue(bomLine.BomLine, 0, qty);
                workOrderIssue.LotIssues.AddRange(new DbSet<LotIssue>(bomLine.Stocks.Where(s => s.TakenQty > 0).Select(s => new LotIssue()
                    {
                        Article = s.Lot.Article as Article,
                        LotGroup = s.Lot,
                        Quantity = (decimal)s.TakenQty
                    })
                ));
                workOrderIssue.Store = store;
                result.Append(workOrderIssue.Save());
            }
            if (result.Succeed)
            {
                // Only after every save succeeds, the stored per-line data for this device is
                // cleared, so after a failure the entered quantities stay for a retry.
                this.BomLines.ForEach(bl => UserData.ClearData($"WorkOrderIssue.BomLine.[[]{bl.Id}].", WorkOrderDataBase.SessionKey));
            }
            return result;
        }
    }
}
