/*
 * Lists one day's work orders of the model's document type and checks material stock for the
 * selected order. HasMaterials builds a WorkOrderInput on first access and keeps it, so a later
 * change to WorkOrderId does not reach it. MoveNext does nothing, so the step never advances
 * through this model.
 */
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Hydra.Enova;
using Logistyka.Web.Controllers;
using Worm;
using static Worm.Factory;
using System;
using System.ComponentModel;
using System.Linq;
using System.Web.Mvc;

namespace Logistyka.Web.Models;

[Description("Lista zleceń")]
public class WorkOrderListModel : WorkOrderDataBase
{
    private WorkOrderInput _inputModel;

    public WorkOrderListModel()
    {

    }

    public System.Nullable<DateTime> RequiredDate { get; set; } = DbNow.Date;

    public DbSet<WorkOrder> Orders
    {
        get
        {
            // A null date falls back to the database's current date; the filter keeps orders due
            // from that midnight up to, but not including, the next.
            var requiredDate = RequiredDate ?? DbNow.Date;
            var nextDay = requiredDate.AddDays(1);
            return DbObject<WorkOrder>
                .Where(wo => wo.WorkOrderType.Symbol == DocumentType
                    && wo.RequiredDate >= requiredDate
                    && wo.RequiredDate < nextDay
                )
                .Load();
        }
    }

    public System.Nullable<int> RoutingLineId { get; set; }

    private WorkOrderInput WorkOrderInput => _inputModel ??= new WorkOrderInput(DocumentType, InputIssueType.UsageAndWate)
    {
        WorkOrderId = WorkOrderId,
    };

    public bool HasMaterials
    {
        get
        {
            // Every BOM line needs strictly more available stock than it has to issue, so equal
            // amounts count as missing; with no BOM lines the result is true.
            return WorkOrderInput.BomLines.All(bl =>
                (double)bl.ToIssueQty < bl.Stocks.Sum(s => s.AvaliableQty));
        }
    }

    public DbSet<RoutingLine> RoutingLines
    {
        get { return WorkOrder?.RoutingLines; }
    }

    public override void MoveNext()
    {

    }

    protected internal override Result Valid()
    {
        var validResult = new Result();
        // At step 1 the base result is copied into a new Result; at other steps it is used as is;
        // in both cases IsValid is set from it.
        if (CurrentStep == 1)
        {
            validResult.Append(base.Valid());
        }
        else
        {
            validResult = base.Valid();
        }
        IsValid = validResult.Succeed;
        return validResult;
    }
}
