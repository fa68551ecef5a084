/*
 * Records a digital print run against a sales order line's work order and issues the paint and
 * thinner it used. Save first creates a labor entry for the print process. GetIssues then works
 * out a quantity per item, and GetIssue adds each as a BOM line and a saved work order issue.
 * Every save result is gathered into one Result, partly through the _issueResult field, before the
 * issues go to the shared issue-out document builder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Business;
using Worm;
using Process = Lorvirix.Manufacture.Business.Process;
using Employee = Lorvirix.Manufacture.Business.Employee;

namespace Logistyka.Web.Models
{
    public class DigitalPrint : RegisterBase
    {
        private const string FeatRoot = "\\Emulsje\\Dip_tech\\";
        private const string PaintFeatValue = "Farby";
        private const string ThinnerFeatValue = "Płyn_płuczący";
        public const string RateFeatName = "Wskaźnik";

        /// <summary>
        /// Holds the Result that Save is filling, so GetIssue can append each issue's save outcome.
        /// It is set only after labor creation succeeded.
        /// </summary>
        private Result _issueResult;

        public DigitalPrint(int salesOrderId) : base(salesOrderId)
        {
        }

        public DigitalPrint()
        {
        }

        public WorkOrderLine WorkOrderLine => SalesOrderLine.WorkOrderLine;

        [Display(Name = "Ilość farby na szt (g)")]
        public decimal PaintPerPcs { get; set; }

        [Display(Name = "Ilość (szt)")]
        public int Quantity { get; set; }

        public Result Save(Employee employee)
        {
            var result = new Result();
            var labor = CreateLabor(employee, result);

            if (result.Succeed) {
                _issueResult = result;
                // GetIssues is a lazy iterator, so ToArray is what actually runs the BOM line and
                // issue saves. The Succeed check below relies on those outcomes already being
                // appended.
                var issues = GetIssues(labor).ToArray();

                if (result.Succeed) {
                    // The trailing ToArray enumerates the returned sequence and discards the
                    // array; errors reach the caller only through result.
                    BaseLaborData.CreateIssueOutDocument(
                        issues, 
                        Settings.PrirorenIssueDocumentDef,
                        Settings.PrirorenIssueRelationDocumentDef,
                        result,
                        true
                    ).ToArray();
                }
            }

            return result;
        }

        private IEnumerable<Tuple<WorkOrder, WorkOrderIssue, Store>> GetIssues(WorkOrderLabor labor)
        {
            var workOrderBom = WorkOrderLine.BOM;
            
            var paintItemData = LoadItems(PaintFeatValue)
                .Select(item => {
                    // Example: 12 g per piece and 500 pieces give 12 / 1000 * 500 / 6 = 1. With a
                    // rate feature of 0.5 the issue is 0.5, rounded to four decimals. A missing
                    // rate defaults to 0, and the filter below drops that item.
                    decimal issueQty = PaintPerPcs / 1000 * Quantity / 6;
                    decimal paintQty = Math.Round(issueQty * item.Article.GetEnovaFeatureValue(RateFeatName, 0m), 4);
                    return (item, paintQty);
                })
                .Where(paintData => paintData.paintQty > 0m);
            
            foreach (var paintData in paintItemData) {
                yield return GetIssue(workOrderBom, labor, paintData.paintQty, paintData.item);
            }
            
            var thinnerItemData= LoadItems(ThinnerFeatValue)
                .Select(item => {
                    // Thinner skips the division by 6: the same 12 g and 500 pieces with a rate of
                    // 0.2 give 6 * 0.2 = 1.2.
                    decimal thinnerQty = Math.Round(PaintPerPcs / 1000 * Quantity * item.Article.GetEnovaFeatureValue(RateFeatName, 0m), 4);
                    return (thinnerQty, item);
                })
                .Where(thinnerData => thinnerData.thinnerQty > 0m);
            
            foreach (var thinnerData in thinnerItemData) {
                yield return GetIssue(workOrderBom, labor, thinnerData.thinnerQty, thinnerData.item);
            }
        }

        private Tuple<WorkOrder, WorkOrderIssue, Store> GetIssue(
            WorkOrderBOM workOrderBom, WorkOrderLabor labor, decimal issueQty, Item item)
        {
            var wol = workOrderBom.AddLine(item, issueQty);
            var wo = WorkOrder.CreateIssue(wol, issueQty, 0, labor);
            
            _issueResult.Append(wo.Save());
            
            // Pairs the new issue with the line's own work order and the current device's store.
            return new Tuple<WorkOrder, WorkOrderIssue, Store>(WorkOrderLine.WorkOrder, wo, DeviceConfig.Current.Store);
        }
        
        private DbSet<Item> LoadItems(string featValue)
        {
            string fullValue = FeatRoot + featValue + "\\";
            
            // The feature's Parent values are article ids, and items are then loaded by matching
            // ArticleId.
            var articleIds = DbObject<EnovaFeature>.Where(ef =>
                ef.Name == PaintFeatValue && ef.ParentType == "Towary" && ef.Data == fullValue
            ).GetVector<int?>("Parent");
            
            return DbObject<Item>.WhereIn(a => a.ArticleId, articleIds).Load();
        }

        private WorkOrderLabor CreateLabor(Employee employee, Result result)
        {
            var printProcShortcut = Settings.Instance.DigitalPrintProcessShortcut;
            var wol = WorkOrderLine;
            var routingLine = wol.RoutingLines.FirstOrDefault(rl => rl.Process.Shortcut == printProcShortcut);
            
            // When the line has no routing step for the configured print process, the BOM is
            // reloaded and a step is created with the entered Quantity.
            if (routingLine == null) {
                wol.BOM.Reload();
                routingLine = new RoutingLine {
                    Process = Process.Get(pr => pr.Shortcut == printProcShortcut),
                    WorkOrderBOM = wol.BOM,
                    WorkOrderLineId = wol.Id, 
                    Quantity = Quantity
                };
                result.Append(routingLine.Save());
            }
            
            var date = Factory.DbNow;
            var labor = BaseLaborData.CreateWorkOrderLabor(routingLine, DeviceConfig.Current.DefaultMachine, Quantity, 0, date, date);
            result.Append(labor.Save());

            // Employee labor is attached only if the routing line and labor saves both succeeded.
            if (result.Succeed) {
                BaseLaborData.CreateEmployeeLabor(labor, employee, date);
            }

            return labor;
        }
    }
}
