/*
 * Builds one row per cutting program from a grouped SQL query over open schedules, then lazily
 * derives that program's lines, materials and sales order lines on demand, caching most of them in
 * private fields for the object's lifetime. The static constructor must run before any query,
 * because it fills the settings-based placeholders of the SQL template and switches the adapter to
 * the custom select. Sheet quantity and sheet family can come from cookies, and used stock comes
 * from ValsazaUsedStockData records keyed by the program shortcut. Load applies the configured
 * date filter, and Check gathers validation errors before cutting begins.
 */
using Hydra.Enova;
using Logistyka.Web.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;
using Worm.Features;
using Worm.Ui.Core;

namespace Logistyka.Web.Models
{
    [DbCustomQuery(default(QueryType), "")]
    public class ProgramData : DbObject<ProgramData>
    {
        #region constants

        /// <summary>
        /// Looks up the two feature definitions by shortcut, keeps schedules of the configured
        /// process whose work order line is not flagged 'True', drops those with no remaining
        /// quantity, and groups by program value. For example, schedules with PlanQty 10 and labor
        /// 4, and PlanQty 5 and labor 5, leave only the first, giving PlanQty 10 and LinesCount 1.
        /// Every row gets the constant Id 1, and FirstId holds the highest schedule Id in the
        /// group. The {0} and {1} slots are not replaced in the static constructor.
        /// </summary>
        const string CustomQuery =
            @"DECLARE @nrProgFeat int, @isOkFeat int,
             @cutPrShort nvarchar({processLenght})
            SET @nrProgFeat = (SELECT FD.Id FROM Manufacture.FeatureDef FD WHERE Shortcut = '{program}' AND FD.ObjectType = 'Lorvirix.Manufacture.Business.Schedules.Schedule')
               SET @isOkFeat = (SELECT FD.Id FROM Manufacture.FeatureDef FD WHERE Shortcut = '{finished}' AND FD.ObjectType = 'Lorvirix.Manufacture.Business.WorkOrderLine')
               SET @cutPrShort = '{process}'
            SELECT {0} 1 AS Id, * FROM (SELECT MAX(PL.WolDate) WolDate, PL.Program, 
                SUM(PL.PlanQty) PlanQty, COUNT(PL.Id) AS LinesCount, MAX(PL.Id) FirstId 
                FROM 
		            (SELECT PF.Value AS Program, S.PlanQty, S.Id, 
			            ISNULL((SELECT SUM(LaborQty) FROM Manufacture.WorkOrderLabor L WHERE L.ScheduleId = S.Id), 0) AS LaborQty, 
		            WOL.CreatedDate WolDate
		            FROM Manufacture.Schedule S          
		                INNER JOIN Manufacture.Feature PF ON PF.DefinitionId = @nrProgFeat
		                AND PF.ObjectId = S.Id
		                INNER JOIN Manufacture.BomItem CP ON CP.Id = S.RoutingProcessId		                
		                AND CP.ShortName = @cutPrShort
                        INNER JOIN Manufacture.WorkOrderItem WOL ON WOL.Id = S.WorkOrderItemID
                        LEFT JOIN Manufacture.Feature IsOkFeat ON IsOkFeat.ObjectId = CP.WorkOrderLineId AND IsOkFeat.DefinitionId = @isOkFeat
                        WHERE (IsOkFeat.Value IS NULL OR IsOkFeat.Value != 'True')
		            )PL
	            WHERE PL.PlanQty - PL.LaborQty > 0
	            GROUP BY PL.Program) AS T {1} ";

        /// <summary>
        /// Schedule feature shortcuts that MaterialName combines into a sheet description.
        /// </summary>
        const string SheetDimFDef = "SheetDim";
        const string SheetProducerFDef = "SheetProducer";

        #endregion

        /// <summary>
        /// Runs once per type, so later changes to these settings do not reach the query. The
        /// nvarchar length comes from the raw shortcut, so "CUT" becomes nvarchar(3), which the
        /// escaped literal still fits once SQL parses it. OR-ing Select into the flags makes the
        /// adapter use this text for selects.
        /// </summary>
        static ProgramData()
        {
            ((TableAdapter)Adapter).SelectQuery = CustomQuery
                .Replace("{program}", EscapeSql(Settings.Instance.ValsazaProgramFeatureShortcut))
                .Replace("{process}", EscapeSql(Settings.Instance.ValsazaProcessShortcut))
                .Replace("{processLenght}", Settings.Instance.ValsazaProcessShortcut.Length.ToString())
                .Replace("{finished}", EscapeSql(Settings.Instance.ValsazaIsFinishedFeatureShortcut));

            ((TableAdapter)Adapter).CustomQuery |= QueryType.Select;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its SQL string literal, so O'K
        /// becomes O''K. A null value stays null.
        /// </summary>
        private static string EscapeSql(string value) => value?.Replace("'", "''");

        #region properties

        [DbField]
        public int LinesCount { get; set; }

        [DbField("PlanQty")]
        public decimal Quantity { get; set; }

        /// <summary>
        /// Holds the grouped program feature value, and an empty value marks the object as new.
        /// </summary>
        [DbField("Program")]
        public string Shortcut { get; set; }

        [DbField]
        public DateTime WolDate { get; set; }

        /// <summary>
        /// Holds the largest schedule Id of the group, which FirstLine uses for its lookup.
        /// </summary>
        [DbField]
        public int FirstId { get; set; }

        private DbSet<CuttingLineData> _allLines;
        public DbSet<CuttingLineData> AllLines => _allLines ?? (_allLines = CuttingLineData.LoadByProgram(Shortcut));

        private CuttingLineData[] _lines;
        /// <summary>
        /// Keeps only lines that still have quantity to do and are not finished, ordered by
        /// OrdinalNo. The array is cached, so later changes to AllLines are not seen.
        /// </summary>
        public CuttingLineData[] Lines => _lines ?? (_lines = AllLines.Where(cld => cld.ToDoQty > 0 && !cld.IsFinished).OrderBy(l => l.OrdinalNo).ToArray());

        private CuttingLineData _firstLine;
        /// <summary>
        /// Falls back to an empty CuttingLineData, so callers can chain members without null
        /// checks. The fallback is cached as well.
        /// </summary>
        public CuttingLineData FirstLine => _firstLine ?? (_firstLine = CuttingLineData.Get(cld => cld.Id == FirstId) ?? new CuttingLineData());

        private Article _currentMaterial;
        /// <summary>
        /// Prefers the material of the first recorded used stock, otherwise the BOM input material.
        /// The first result is cached even if stocks are recorded afterwards.
        /// </summary>
        public Article CurrentMaterial
        {
            get
            {
                if (_currentMaterial != null)
                    return _currentMaterial;

                // UsedStocks queries again on each access, so it is read once here.
                var mss = UsedStocks.ToArray();
                return _currentMaterial = mss.Any() ? mss.FirstOrDefault().Material : Material;
            }
        }


        private Article _material;
        public Article Material
        {
            get
            {
                if (_material != null)
                    return _material;

                // Takes the first input line of the first line's BOM, or an empty Article when
                // there is none.
                var bomLine = FirstLine.WorkOrderLine.BOM.Lines.FirstOrDefault(l => l.Input);
                _material = bomLine != null ? bomLine.Item.Article : new Article();

                return _material;
            }
        }

        public int SheetQty => FirstLine.SheetQty;
        public int UsedSheetQty
        {
            // With lots, the getter sums the recorded used stock quantities and ignores the
            // cookie, but the setter still writes the cookie.
            get => Settings.Instance.ValsazaUseLot ? UsedStocks.Sum(us => us.Quantity) : CookieHelper.GetValue<int>(ValsazaLaborData.CookiePrefix + "UsedSheetQty");
            set => CookieHelper.SetValue(ValsazaLaborData.CookiePrefix + "UsedSheetQty", value);
        }

        public string UsedSheetFam
        {
            get
            {
                var value = CookieHelper.GetValue<string>(ValsazaLaborData.CookiePrefix + "UsedSheetFam");
                // A non-empty cookie value overrides the FAM feature of the first line's item.
                return !string.IsNullOrEmpty(value) ? value  : FirstLine.Item.Features["FAM"].GetValue<string>();
            }
            set => CookieHelper.SetValue(ValsazaLaborData.CookiePrefix + "UsedSheetFam", value);
        }

        public decimal SheetArea => UsedStocks.Sum(us => us.Area);

        public bool IsNew => string.IsNullOrEmpty(Shortcut);

        private bool? _hasCuttingOrder;
        /// <summary>
        /// The nullable cache remembers a false result too, so the sales order lines are scanned
        /// only once.
        /// </summary>
        public bool HasCuttingOrder => (_hasCuttingOrder ?? (_hasCuttingOrder = SalesOrderLines.Any(sol => sol.Document.DocumentDef.Shortcut == Settings.Instance.CuttingOrderDef))).GetValueOrDefault();

        private IEnumerable<SalesOrderLine> _salesOrderLines;
        /// <summary>
        /// Sales order lines of all open lines, with duplicates removed.
        /// </summary>
        private IEnumerable<SalesOrderLine> SalesOrderLines => _salesOrderLines ?? (_salesOrderLines = Lines.SelectMany(cld => cld.WorkOrderLine.SalesOrderLines).Distinct());

        /// <summary>
        /// Not cached, so every access runs a new load. A blank shortcut yields an empty sequence
        /// without a query.
        /// </summary>
        public IEnumerable<ValsazaUsedStockData> UsedStocks => string.IsNullOrWhiteSpace(Shortcut) ? Enumerable.Empty<ValsazaUsedStockData>() : UsedStockData.Load(Shortcut);

        public string MaterialName
        {
            get
            {
                // Without lots, the dimension and producer features of the first line's schedule
                // are used, but only when both are filled.
                if (Settings.Instance.ValsazaUseLot)
                    return Material.Name;

                var schedule = FirstLine.Schedule;

                if (schedule != null
                    && !string.IsNullOrEmpty(schedule.Features[SheetDimFDef].ValueText)
                    && !string.IsNullOrEmpty(schedule.Features[SheetProducerFDef].ValueText))
                {
                    return $"{schedule.Features[SheetDimFDef].Value} {schedule.Features[SheetProducerFDef].Value}";
                }

                return Material.Name;
            }
        }

        #endregion

        /// <summary>
        /// A blank shortcut returns null instead of querying.
        /// </summary>
        public static ProgramData Get(string shortcut)
        {
            if (!string.IsNullOrWhiteSpace(shortcut))
                return Get(pr => pr.Shortcut == shortcut);
            return null;
        }

        /// <summary>
        /// Starts from None(), so a filter type outside the three cases loads that empty query.
        /// Both date filters are strict and use database time, either from the first day of its
        /// year or from one year back.
        /// </summary>
        public static DbSet<ProgramData> Load()
        {
            var load = None();

            switch (Settings.Instance.ValsazaOrderFilterType)
            {
                case DateFilterType.Current:
                    var dateFrom = Factory.DbNow.FirstDayOfYear();
                    load = Where(so => so.WolDate > dateFrom);
                    break;
                case DateFilterType.YearBefore:
                    var yearBefore = Factory.DbNow.AddYears(-1);
                    load = Where(so => so.WolDate > yearBefore);
                    break;
                case DateFilterType.All:
                    load = All();
                    break;
            }

            return load.Load();
        }

        /// <summary>
        /// Feature names depend on ValsazaAutoRwPw: HPlus and LPlus on the sales order line, or h
        /// and l on its item. When any line belongs to a cutting order, each line from another
        /// document definition is an error.
        /// </summary>
        public Result Check()
        {
            var check = new Result();


            foreach (var salesOrderLine in SalesOrderLines)
            {
                if (Settings.Instance.ValsazaAutoRwPw)
                {
                    check.Append(CheckFeature(salesOrderLine, "HPlus"));
                    check.Append(CheckFeature(salesOrderLine, "LPlus"));
                }
                else
                {
                    check.Append(CheckFeature(salesOrderLine, "h", true));
                    check.Append(CheckFeature(salesOrderLine, "l", true));
                }

                if (HasCuttingOrder && salesOrderLine.Document.DocumentDef.Shortcut != Settings.Instance.CuttingOrderDef)
                {
                    check.AddError("W programie występują inne zamówienia niż zamówienia cięcia " + salesOrderLine.Document.Shortcut);
                }

            }

            // Stops at the first open line whose BOM has no input item line, so at most one such
            // error is reported.
            foreach (var cld in Lines)
            {
                if (cld.WorkOrderLine.BOM.ItemLines.FirstOrDefault(il => il.Input) != null) continue;

                check.AddError($"Brak składnika wejściowego w strukturze pozycji zlecenia {cld.WorkOrderShortcut} {cld.Item.Shortcut} {cld.PlanQty:n0}szt");
                return check;
            }

            return check;
        }

        /// <summary>
        /// An empty value or "0" counts as missing. forItem reads the features of the line's item
        /// instead of the line itself.
        /// </summary>
        private static Result CheckFeature(SalesOrderLine salesOrderLine, string shortuct, bool forItem = false)
        {
            var result = new Result();

            var featurable = forItem ? salesOrderLine.Item : (IFeaturable)salesOrderLine;
            var value = featurable.Features[shortuct].ValueText;

            if (string.IsNullOrEmpty(value) || value == "0")
                return result.AddError(
                    $"Brak wypełnionej cechy {shortuct} dla {(featurable is Item ? "Indeksu" : string.Empty)} pozycji zamówienia {salesOrderLine.Document.Shortcut} Lp.{salesOrderLine.OrdinalNo} {salesOrderLine.Article.Shortcut}");

            return result;
        }
    }
}
