using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Enova;
using Logistyka.Web.Controllers;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.Models.Synteza
{
    /// <summary>
    /// Issue of the components of a set work order (ZPZ): the taken quantity of a line is used up
    /// to the quantity still to issue, the rest is posted as waste.
    /// </summary>
    public class WorkOrderSetInput : WorkOrderInputBase
    {
        public WorkOrderSetInput() : base(SetDocumnetType)
        {
        }

        public override List<BomLineIssue> BomLines
        {
            get
            {
                // Lines that still have quantity to issue come first, then the rest in shortcut
                // order.
                return WorkOrder.BomLines.Where(l => l.Input).Select(bl => new BomLineIssue
                {
                    BomLineId = bl.Id,
                    WorkOrderId = WorkOrderId,
                    Type = InputIssueType.UsageAndWate
                }).OrderByDescending(bl => bl.ToIssueQty > 0).ThenBy(bl => bl.Shortcut).ToList();
            }
        }

        public override Result Save()
        {
            var result = new Result();
            var store = PwtStore;
            foreach (var bomLine in BomLines.Where(bl => bl.TakenQty > 0))
            {
                var qty = Convert.ToDecimal(bomLine.TakenQty);
                // For example 12 taken with 10 still to issue gives usage 10 and waste 2.
                var usage = Math.Min(qty, Math.Max(bomLine.ToIssueQty, 0));
                bomLine.BomLine.Store = store;
                var workOrderIssue = WorkOrder.CreateIssue(bomLine.BomLine, usage, qty - usage);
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
                // Entered quantities stay after a failure so they can be retried.
                BomLines.ForEach(bl => UserData.ClearData($"WorkOrderIssue.BomLine.[[]{bl.Id}].", SessionKey));
            }
            return result;
        }
    }
}
