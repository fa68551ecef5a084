/*
 * Closes a sub-product work order by posting its input issues that have no store document yet.
 * Positive issue quantities go onto one output document, and positive scrap quantities go onto a
 * scrap document; each document is built from issues merged per item. After each document is
 * created, the issues it covers get its id in StoreDocumentId, which removes them from later
 * GetIssues results. The base close runs only when every step succeeded.
 */
using System.Collections.Generic;
using System.Linq;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;

namespace Logistyka.Web.Models
{
    public class WorkOrderSubProductClose : WorkOrderClose
    {
        public WorkOrderSubProductClose()
        {
            DocumentType = SubProductDocumnetType;
        }

        public override Result Save()
        {
            //Rejestrowane są rozchody nowych partii
            var result = new Result();
            // Lots of all unposted input issues are validated before any document is created, so a
            // lot error leaves nothing written.
            var inputs = WorkOrder.Issues.Where(iss => iss.Input && iss.StoreDocumentId == DbObject.ZeroId);
            result.Append(inputs.ValidateLots());
            if (result.Fail) return result;

            var workOrder = WorkOrder;
            var groupedIssues = GetGroupedIssue(false);
            var workOrderType = workOrder.WorkOrderType;
            var input = HMDocument.CreateIssueOutputDocument(groupedIssues, workOrder, PwtStore,
                workOrderType.OutputDocumentDef.Shortcut, "", null, null);
            result.Append(input);
            if (result.Fail) return result;

            // Every unposted issue is linked to the output document id.
            foreach (var iss in GetIssues(false))
            {
                // input.Data carries the id of the document just created.
                iss.StoreDocumentId = (int)input.Data;
                iss.Save();
            }

            // This is evaluated after the linking above, so an issue with both issue and scrap
            // quantities already has a document id and is excluded here.
            var inputArray = GetGroupedIssue(true).ToArray();
            if (inputArray.Any())
            {
                input = CreateScrapDocument(inputArray, workOrder);
                result.Append(input);
                if (result.Fail) return result;
            }

            foreach (var iss in GetIssues(true))
            {
                iss.StoreDocumentId = (int)input.Data;
                iss.Save();
            }

            if (result.Succeed)
                result.Append(base.Save());
            return result;
        }

        private IEnumerable<WorkOrderIssue> GetGroupedIssue(bool scarp) =>
            GetIssues(scarp).GroupBy(iss => iss.Item).Select(isg =>
            {
                // Merges one item's issues into a new record (Id reset). For example, issues of 3
                // and 5 give one issue of 8 with the later date, and their lot issues are summed
                // per lot group.
                var issue = isg.First().Clone();
                issue.Id = DbObject.ZeroId;
                issue.IssueQty = isg.Sum(i => i.IssueQty);
                issue.IssueDate = isg.Max(l => l.IssueDate);
                issue.LotIssues = new DbSet<LotIssue>(isg.SelectMany(iss => iss.LotIssues)
                    .GroupBy(li => li.LotGroup).Select(lig => new LotIssue
                    {
                        LotGroup = lig.Key,
                        Quantity = lig.Sum(l => l.Quantity),
                        Article = lig.First().Article
                    }));
                return issue;
            });

        /// <summary>
        /// A true flag selects issues with positive ScrapQty, otherwise positive IssueQty; both
        /// keep only input issues not yet linked to a store document.
        /// </summary>
        private IEnumerable<WorkOrderIssue> GetIssues(bool scarp) =>
              (scarp ? WorkOrder.Issues.Where(iss => iss.ScrapQty > decimal.Zero) : WorkOrder.Issues.Where(iss => iss.IssueQty > decimal.Zero))
                .Where(iss => iss.Input && iss.StoreDocumentId == DbObject.ZeroId);
    }
}
