using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.Models
{
    /// <summary>
    /// Base of the output registration wizard: the produced quantity, the package of the lot and
    /// the material use that output of a product order books.
    /// </summary>
    public abstract class WorkOrderOutputBase : WorkOrderDataBase
    {
        public const int InputStepNo = WorkOrderStepNo;

        protected WorkOrderOutputBase()
        {
        }

        protected WorkOrderOutputBase(string documentType)
            : base(documentType)
        {
        }

        [Display(Name = "Ilość")]
        public double IssueQty { get; set; }

        /// <summary>
        /// The package (lot) the output is registered on; none by default.
        /// </summary>
        protected virtual Package Package
        {
            get { return null; }
        }

        /// <summary>
        /// Tells the other terminals and caches that the work order changed.
        /// </summary>
        public void NotifyChanged()
        {
            DbObject<WorkOrder>.Adapter.OnObjectChanged(OperationType.Update, WorkOrder);
        }

        /// <summary>
        /// Books the input BOM lines used by IssueQty products: one issue per line with lots taken
        /// first-expiry-first from the production store, then one issue document for them. For
        /// example 4 per batch of 10 with 25 produced issues 10.
        /// </summary>
        protected Result CreateOutputIssues()
        {
            var result = new Result();
            var issues = new List<WorkOrderIssue>();
            foreach (var bomLine in WorkOrderLine.BomLines.Where(bl => bl.Input))
            {
                var qty = bomLine.Quantity / bomLine.BaseBom.BatchSize * (decimal)IssueQty;
                if (qty <= decimal.Zero)
                {
                    continue;
                }
                var issue = CreateIssue(bomLine, qty, decimal.Zero);
                issue.Store = PwtStore;
                SetLots(bomLine, result, qty, issue);
                issues.Add(issue);
            }
            if (result.Fail || !issues.Any())
            {
                return result;
            }

            var document = HMDocument.CreateIssueOutputDocument(issues, WorkOrder, PwtStore);
            result.Append(document);
            if (document.Succeed)
            {
                foreach (var issue in issues)
                {
                    issue.StoreDocumentId = (int)document.Data;
                    result.Append(issue.Save());
                }
            }
            return result;
        }
    }
}
