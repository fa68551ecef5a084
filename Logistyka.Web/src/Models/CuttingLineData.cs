/*
 * Loads the cutting-process schedule rows for the Valsaza labor screens with a hand-written SQL
 * query, one object per schedule. Each object reaches its work order line, sales order line and
 * item lazily, on first access. The static constructor fills the settings-driven placeholders
 * once, and LoadByProgram then narrows the query by date and program. Quantities the user enters
 * are kept in UserData under per-row keys rather than in the queried row.
 */
using System;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;
using Worm.Features;
using Worm.Ui.Core;
using Schedule = Lorvirix.Manufacture.Business.Schedules.Schedule;

namespace Logistyka.Web.Models
{
    [DbCustomQuery]
    public class CuttingLineData : DbObject<CuttingLineData>
    {
        /// <summary>
        /// Feature definition ids are looked up by shortcut first, so the main select can join
        /// Manufacture.Feature on plain ids. The inner joins drop schedules without a program and
        /// keep only the configured process. The other features are left joins, so a missing value
        /// gives null, and IsFinished turns null into false. WolLp numbers the items of one work
        /// order by id: items 10, 14 and 20 give item 14 the value 2.
        /// </summary>
        private const string CustomQuery =
            @"
DECLARE @nrProgFeat int, @isOkFeat int, @ordNoFeat int, @nextPrFeat int, @sheetQtyFeat int, @cutPrShort char({processLenght}) 

SET @nrProgFeat = (SELECT FD.Id
    FROM   Manufacture.FeatureDef FD 
    WHERE  Shortcut = '{program}' AND FD.ObjectType = 'Lorvirix.Manufacture.Business.Schedules.Schedule')
SET @isOkFeat = (SELECT FD.Id
                   FROM   Manufacture.FeatureDef FD 
                   WHERE  Shortcut = '{finished}' AND FD.ObjectType = 'Lorvirix.Manufacture.Business.WorkOrderLine')
SET @ordNoFeat = (SELECT FD.Id
    FROM   Manufacture.FeatureDef FD 
    WHERE  Shortcut = 'OptyOrdinalNo' AND FD.ObjectType = 'Lorvirix.Manufacture.Business.Schedules.Schedule')
SET @nextPrFeat = (SELECT FD.Id
    FROM   Manufacture.FeatureDef FD 
    WHERE  Shortcut = '{nextProcess}' AND FD.ObjectType = 'Lorvirix.Manufacture.Business.Schedules.Schedule')
SET @sheetQtyFeat = (SELECT FD.Id
    FROM   Manufacture.FeatureDef FD 
    WHERE  Shortcut = 'SheetQty' AND FD.ObjectType = 'Lorvirix.Manufacture.Business.Schedules.Schedule')
SET @cutPrShort = '{process}'

SELECT
      {0}
      Program,
      Id,
      WorkOrderLineId,
      RoutingLineId,
      PlanQty,
      LaborQty,
	  (PlanQty - LaborQty) AS ToDoQty,
	  WolLp,
      LpOpty,
      NextPr,
      SheetQty,
	  IsFinished,
	  WolDate
FROM
(SELECT  WOL.CreatedDate WolDate, PF.Value AS Program, S.PlanQty
      ,S.Id, S.WorkOrderItemID AS WorkOrderLineId
      ,S.RoutingProcessId AS RoutingLineId
      ,ISNULL((SELECT SUM(LaborQty) FROM Manufacture.WorkOrderLabor L WHERE L.ScheduleId = S.Id), 0) AS LaborQty
      ,CAST(LpFeat.Value AS int) AS LpOpty
      ,NextFeat.Value AS NextPr
      ,CAST(SheetQtyFeat.Value AS int) AS SheetQty
	  ,CAST(ISNULL(IsOkFeat.Value, 0) AS bit) AS IsFinished
	  ,(SELECT ordinalNo FROM (SELECT ROW_NUMBER() over(order by sib.id) as ordinalNo, sib.id AS wolId FROM Manufacture.WorkOrderItem SIB WHERE SIB.WorkOrderId = S.WorkOrderId) AS t WHERE t.wolId = S.WorkOrderItemID) WolLp
FROM            Manufacture.Schedule AS S 
                INNER JOIN Manufacture.WorkOrderItem AS WOL ON S.WorkOrderItemId = WOL.Id 
                INNER JOIN Manufacture.Feature AS PF ON PF.DefinitionId = @nrProgFeat AND PF.ObjectId = S.Id 
				INNER JOIN Manufacture.BomItem AS CP ON CP.Id = S.RoutingProcessId AND CP.ShortName = @cutPrShort
				LEFT JOIN Manufacture.Feature AS LpFeat ON LpFeat.ObjectId = S.Id AND LpFeat.DefinitionId = @ordNoFeat 
				LEFT JOIN Manufacture.Feature AS NextFeat ON NextFeat.ObjectId = S.Id AND NextFeat.DefinitionId = @nextPrFeat 
				LEFT JOIN Manufacture.Feature AS SheetQtyFeat ON SheetQtyFeat.ObjectId = S.Id AND SheetQtyFeat.DefinitionId = @sheetQtyFeat
				LEFT JOIN Manufacture.Feature AS IsOkFeat ON IsOkFeat.ObjectId = S.WorkOrderItemID AND IsOkFeat.DefinitionId = @isOkFeat
) AS PL
{1}
";
        /// <summary>
        /// Runs once per type, so changes to the Valsaza settings are not picked up until the
        /// application restarts.
        /// </summary>
        static CuttingLineData()
        {
            // @cutPrShort is declared as char of exactly the shortcut length, so a five-character
            // shortcut gives char(5) and the ShortName comparison sees the whole value.
            Adapter.SelectQuery = CustomQuery.Replace("{program}", Settings.Instance.ValsazaProgramFeatureShortcut)
                                             .Replace("{process}", Settings.Instance.ValsazaProcessShortcut)
                                             .Replace("{nextProcess}", Settings.Instance.ValsazaNextProcessFeatureShortcut)
                                             .Replace("{processLenght}", Settings.Instance.ValsazaProcessShortcut.Length.ToString())
                                             .Replace("{finished}", Settings.Instance.ValsazaIsFinishedFeatureShortcut);
            // The |= adds the Select flag and keeps any flags already set.
            Adapter.CustomQuery |= QueryType.Select;
        }

        [DbField]
        public string Program { get; set; }

        [DbField]
        public bool IsFinished;

        [DbField]
        public decimal PlanQty { get; set; }

        [DbField("LaborQty")]
        public decimal SumLaborQty { get; set; }

        [DbField]
        public decimal ToDoQty { get; set; }

        public bool IsOverToDo => ToDoQty < LaborQty;

        [DbField]
        public int SheetQty { get; set; }

        [DbField("LpOpty")]
        public int OrdinalNo { get; set; }

        [DbField]
        public long WolLp { get; set; }

        [DbField("NextPr")]
        public string NextProcess { get; set; }

        [DbField]
        public int RoutingLineId { get; set; }

        [DbField]
        public int WorkOrderLineId { get; set; }

        [DbField]
        public DateTime WolDate { get; set; }

        private SalesOrderLine _salesOrderLine;
        /// <summary>
        /// Cached per instance, like the work order line and the sales line features; RoutingLine
        /// and Schedule, by contrast, are fetched again on each access.
        /// </summary>
        private SalesOrderLine SalesOrderLine => _salesOrderLine ?? (_salesOrderLine = WorkOrderLine.SalesOrderLine);

        private FeatureSet _salesLineFeatures;

        public Item Item => WorkOrderLine.Item;

        public RoutingLine RoutingLine => DbObject<RoutingLine>.GetOrCreate(RoutingLineId);

        public Schedule Schedule => DbObject<Schedule>.Get(Id);

        /// <summary>
        /// With HPlus 2000 and LPlus 1500, Rate is 3, so 4 good and 1 scrap pieces give an Area of
        /// 15.
        /// </summary>
        public decimal Area => (LaborQty + ScrapQty) * Rate;
        public decimal Rate => HPlus * LPlus / 1000000;

        private FeatureSet SalesLineFeatures => _salesLineFeatures ?? (_salesLineFeatures = SalesOrderLine.Features);

        private decimal? _lPlus;

        /// <summary>
        /// With ValsazaAutoRwPw set, the length comes from the sales line feature LPlus, otherwise
        /// from the item feature l; a null value becomes 0 and is cached for the life of the
        /// instance.
        /// </summary>
        public decimal LPlus => (_lPlus ?? (_lPlus = (decimal?)(Settings.Instance.ValsazaAutoRwPw ? SalesLineFeatures["LPlus"].Value : (decimal?)SalesOrderLine.Item.Features["l"].Value) ?? 0)).Value;

        private decimal? _hPlus;

        /// <summary>
        /// Same rule as LPlus, using the sales line feature HPlus or the item feature h.
        /// </summary>
        public decimal HPlus => (_hPlus ?? (_hPlus = (decimal?)(Settings.Instance.ValsazaAutoRwPw ? SalesLineFeatures["HPlus"].Value : (decimal?)SalesOrderLine.Item.Features["h"].Value) ?? 0)).Value;

        /// <summary>
        /// Lives in the user session and reads 0 until set; it is separate from SumLaborQty, the
        /// total already booked in the database.
        /// </summary>
        public int LaborQty
        {
            get => GetValue(nameof(LaborQty));
            set => SetValue(nameof(LaborQty), value);
        }

        public int ScrapQty
        {
            get => GetValue(nameof(ScrapQty));
            set => SetValue(nameof(ScrapQty), value);
        }

        /// <summary>
        /// GetValue, SetValue and ClearData all build on this prefix, so changing it changes which
        /// keys ClearData removes.
        /// </summary>
        public static string KeyPrefix => "ValsazaLabor.WorkOrderLine.";

        public string SalesOrderShortcut => $"{SalesOrderLine.MainDocument.Shortcut}({SalesOrderLine.OrdinalNo})";
        public string WorkOrderShortcut => $"{WorkOrderLine.WorkOrder.Shortcut}({WolLp})";

        public Contractor Contractor => SalesOrderLine.Contractor;
        internal WorkOrderLine WorkOrderLine => _workOrderLine ?? (_workOrderLine = DbObject<WorkOrderLine>.GetOrCreate(WorkOrderLineId));
        private WorkOrderLine _workOrderLine;

        /// <summary>
        /// Keys take the form ValsazaLabor.WorkOrderLine.LaborQty[42].Value, and ClearData removes
        /// every key with this prefix.
        /// </summary>
        private int GetValue(string key) => UserData.GetValue(ValsazaLaborData.SessionKey, $"{KeyPrefix}{key}[{Id}].Value", 0);

        private void SetValue(string key, int value) => UserData.SetValue(ValsazaLaborData.SessionKey, $"{KeyPrefix}{key}[{Id}].Value", value);

        public static DbSet<CuttingLineData> LoadByProgram(string shortcut)
        {
            IDbObjectCommand<CuttingLineData> query = None();

            switch (Settings.Instance.ValsazaOrderFilterType)
            {
                // Both date comparisons are strict, so a line created exactly at the boundary is
                // left out; All applies no date limit.
                case DateFilterType.Current:
                    var firstDayOfYear = Factory.DbNow.FirstDayOfYear();
                    query = Where(so => so.WolDate > firstDayOfYear);
                    break;
                case DateFilterType.YearBefore:
                    var yearBefore = Factory.DbNow.AddYears(-1);
                    query = Where(so => so.WolDate > yearBefore);
                    break;
                case DateFilterType.All:
                    query = All();
                    break;
            }

            // The program filter is added on top of the date filter.
            return query.Where(cld => cld.Program == shortcut).Load();
        }

        public static void ClearData() => UserData.ClearData(KeyPrefix, ValsazaLaborData.SessionKey);

        public static void Init()
        {
            // Creating an instance forces the static constructor to run, so the select query is in
            // place before the first load.
            new CuttingLineData();
        }
    }
}
