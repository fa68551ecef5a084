/*
 * Builds production labor records and stock issue documents from schedules and work-order issues.
 * CreateWorkOrderLabor takes its labor time from the start and finish dates and copies data from
 * the routing line and the machine. CreateEmployeeLabor copies a labor's ids, dates and quantities
 * into an employee record, picks a shift from the start time of day, and saves it. The two
 * issue-document methods group issue tuples by work order and then by store. They set the
 * work-order type's document definitions and create one document per store group, appending every
 * creation result to the caller's Result.
 */
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;
using System;
using System.Collections.Generic;
using System.Linq;
using Employee = Lorvirix.Manufacture.Business.Employee;
using DocumentState = Lorvirix.Manufacture.Business.DocumentState;

namespace Logistyka.Web.Models;

public abstract class BaseLaborData
{
    /// <summary>
    /// Uses the schedule's routing line and machine, then stamps the schedule id; nothing is saved
    /// here.
    /// </summary>
    internal static WorkOrderLabor CreateWorkOrderLabor(Schedule schedule, decimal laborQty, decimal scrapQty, DateTime startDate, DateTime? finishDate)
    {
        var labor = CreateWorkOrderLabor(schedule.RoutingLine, schedule.Machine, laborQty,
            scrapQty, startDate, finishDate);
        labor.ScheduleId = schedule.Id;
        return labor;
    }

    internal static WorkOrderLabor CreateWorkOrderLabor(RoutingLine routingLine, Machine machine, decimal laborQty, decimal scrapQty, DateTime startDate, DateTime? finishDate)
    {
        // A null finish date gives zero labor time; a start of 08:00 and a finish of 10:30 give
        // 2:30.
        var laborTime = finishDate == null ? new TimeSpan() : (finishDate.Value - startDate);
        var woLine = routingLine.WorkOrderLine;
        var labor = new WorkOrderLabor
        {
            WorkOrderLine = woLine,
            RoutingLine = routingLine,
            Machine = machine,
            LaborTime = laborTime,
            LaborQty = laborQty,
            Um = routingLine.Um,
            ScrapQty = scrapQty,
            StartDate = startDate,
            FinishDate = finishDate
        };
        return labor;
    }

    /// <summary>
    /// Reads labor.Id for the link and dereferences labor.Machine and labor.RoutingLine, so all of
    /// them must be set before the call.
    /// </summary>
    internal static void CreateEmployeeLabor(WorkOrderLabor labor, Employee employee, DateTime shiftDate)
    {
        var empLabor = new EmployeeLabor();
        empLabor.WorkOrderLaborId = labor.Id;
        empLabor.WorkCenterId = labor.Machine.WorkCenterId;
        empLabor.MachineId = labor.MachineId;
        empLabor.RoutingLineId = labor.RoutingLine.Id;
        empLabor.EmployeeId = employee.Id;
        empLabor.StartDate = labor.StartDate;
        empLabor.FinishDate = labor.FinishDate;
        empLabor.LaborTime = labor.LaborTime;
        empLabor.Quantity = Convert.ToDecimal(labor.LaborQty);
        empLabor.ScrapQty = Convert.ToDecimal(labor.ScrapQty);
        empLabor.ShiftDate = shiftDate;
        var startDate = labor.StartDate;
        // The shift comes from the labor's start time of day, not from shiftDate; it stays null
        // when no shift matches.
        empLabor.Shift = GetShift(startDate.TimeOfDay)?.Shortcut;
        empLabor.Save();
    }

    /// <summary>
    /// As an iterator this body runs only while the caller enumerates it, so no document is created
    /// until then. toBuffer chooses the Buffered state over Stabilized on the work-order type
    /// before any document is made.
    /// </summary>
    internal static IEnumerable<HMDocument> CreateIssueOutDocument(IEnumerable<Tuple<WorkOrder, WorkOrderIssue, Store>> issues, DocumentDef docDef, RelationDef relDef, Result result,
        bool createLink = true, bool toBuffer = false)
    {
        foreach (var wo in issues.GroupBy(iss => iss.Item1))
        {
            var type = wo.Key.WorkOrderType;
            type.OutputDocumentDef = docDef;
            type.OutputDocumentRelationDef = relDef;
            type.OutputDocumentState = toBuffer ? DocumentState.Buffered : DocumentState.Stabilized;
            var stores = wo.Select(iss => iss);
            
            foreach (var store in stores.GroupBy(wi => wi.Item3))
            {
                var issuesToCreate = store
                    .Select(iss => iss.Item2)
                    .ToArray();

                // Tags each issue with its sales-order line's ordinal number under "Pozycja",
                // which needs WorkOrderLine.SalesOrderLine to be set.
                if (createLink)
                {
                    foreach (var iss in issuesToCreate)
                    {
                        iss.NativeFeatures.Add("Pozycja", iss.WorkOrderLine.SalesOrderLine.OrdinalNo);
                    }
                }

                // store.First().Item3 is the group's store key, since every tuple in the group
                // shares it.
                var documentResult = HMDocument.CreateIssueOutputDocument(issuesToCreate, wo.Key, store.First().Item3, 
                    "");
                // The creation result's data is read as an int document id; the document is only
                // yielded when it loads, but the result is appended either way.
                result.Append(documentResult);
                var doc = documentResult.Data is int docId ? HMDocument.Get(docId) : null;
                if (doc != null)
                {
                    yield return doc;
                }
            }
        }
    }

    /// <summary>
    /// Same grouping as the output method, but eager, and only the results are collected; no
    /// documents are returned.
    /// </summary>
    internal static void CreateIssueInDocument(IEnumerable<Tuple<WorkOrder, WorkOrderIssue, Store>> issues, DocumentDef docDef, RelationDef relDef, Result result)
    {
        foreach (var wo in issues.GroupBy(iss => iss.Item1))
        {
            var type = wo.Key.WorkOrderType;
            type.InputDocumentDef = docDef;
            type.InputDocumentRelationDef = relDef;
            
            foreach (var store in wo.GroupBy(wi => wi.Item3))
            {
                var issuesToCreate = store.Select(iss => iss.Item2)
                    .ToArray();

                var documentResult = HMDocument.CreateIssueInputDocument(new IssueParams(type, false),
                    issuesToCreate, wo.Key, store.First().Item3);
                result.Append(documentResult);
            }
        }
    }

    /// <summary>
    /// Loads every shift on each call and returns the first, by parsed Start, whose [Start, End)
    /// holds the time. A shift whose End is before its Start matches any time. With 06:00–14:00,
    /// 14:00–22:00 and 22:00–06:00, 23:00 and 03:00 both fall through to the third. A null time
    /// fails the lifted comparisons, so only such a wrapping shift can match it. Start and End must
    /// parse as TimeSpan, or TimeSpan.Parse throws.
    /// </summary>
    public static EmployeeShift GetShift(TimeSpan? time)
    {
        return DbObject<EmployeeShift>.All().Load()
            .OrderBy(s => TimeSpan.Parse(s.Start))
            .FirstOrDefault(es =>
            {
                var start = TimeSpan.Parse(es.Start);
                var end = TimeSpan.Parse(es.End);
                return end >= start ? (time >= start && time < end) : true;
            });
    }
}
