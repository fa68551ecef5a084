/*
 * Holds one scanned work order, loaded lazily by id, for the work-order steps, and checks it at
 * the first step: the order must exist, have the type in DocumentType and not be closed, with
 * extra checks per type. Feature definitions are looked up once and cached in static fields shared
 * by every instance, and some are created and saved when missing. Issues are built by CreateIssue
 * and then filled by SetLots. SetLots splits the quantity across stock lots by expiry date, read
 * from the lot shortcut or else the lot date. GetLotNumber gets lot numbers from a script method
 * named in the settings.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Logistyka.Web.Controllers;
using ClientCenter;
using Hydra.Core;
using Hydra.Enova;
using Lorvirix.Priroren;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Worm.Features;
using Worm.Ui.Core;
using Worm.Ui.Core.Events;

namespace Logistyka.Web.Models
{
    public abstract class WorkOrderDataBase : StepData
    {
        protected const string IssuePurposeFDef = "CelWydaniaRW";
        protected const string KindFeatName = "Rodzaj";
        private const string SetElementKind = "Luzy WG";
        public const int WorkOrderStepNo = 1;
        private const string ProductName = "Lorvirix.Manufacture";
        public const string ProductDocumnetTypePwt = "ZP";
        public const string ProductDocuemntType = "ZPDok";
        public const string SubProductDocumnetType = "ZPN";
        public const string SetDocumnetType = "ZPZ";
        protected const string IssueDiffDocDef = "WDPR";
        /// <summary>
        /// Matches lot shortcuts of six digits, one whitespace and 4 to 8 digits. GetExpDate reads
        /// the six digits as yyMMdd.
        /// </summary>
        readonly Regex _lotRegex = new Regex(@"^(?<Data>\d{6})\s(?<Batch>\d{4,8})$");
        private WorkOrder _workOrder;
        /// <summary>
        /// These static caches are filled on first read and then reused by all instances for the
        /// rest of the process.
        /// </summary>
        private static FeatureDef _isClosedFDef;
        private static FeatureDef _issueQtyFDef;
        private static FeatureDef _doneFDef;
        private static FeatureDef _woStartFDef;
        private static FeatureDef _woStopFDef;
        private static UiScript _mesScriptAction;
        /// <summary>
        /// Caches the result of OutIssueQty for this instance.
        /// </summary>
        private decimal? _outIssueQty;

        protected WorkOrderDataBase() { }

        protected WorkOrderDataBase(string documentType)
        {
            DocumentType = documentType;
        }

        public static Store PwtStore => DeviceConfig.Current.WipStore;
        public string ReturnUrl { get; set; }
        public string DocumentType { get; set; }
        public int WorkOrderId { get; set; }
        public bool IsProductOrder => DocumentType == ProductDocumnetTypePwt;
        public bool IsSubProductOrder => DocumentType == SubProductDocumnetType;

        /// <summary>
        /// Maps ZPZ to SetIssue and ZPN to SubIssue; any other value, including ZP or null, gives
        /// Issue.
        /// </summary>
        public Modules Module
        {
            get
            {
                switch (DocumentType)
                {
                    case SetDocumnetType:
                        return Modules.SetIssue;
                    case SubProductDocumnetType:
                        return Modules.SubIssue;
                    default:
                        return Modules.Issue;
                }
            }
        }

        public static FeatureDef PcsPerBoxFDef => FeatureDef.Get(typeof(Item), "IlSztWKar");

        public static FeatureDef BoxPerPalletFDef =>
            FeatureDef.Get(typeof(Item), "IlKartNaPal");

        public static FeatureDef PcsPerLayerFDef =>
            FeatureDef.Get(typeof(Item), "IlSzNaWarZes");

        public static FeatureDef LayerPerPalletFDef =>
            FeatureDef.Get(typeof(Item), "IlWarZes");

        public static FeatureDef IsAlternativeFDef =>
            FeatureDef.Get(typeof(BOM), "StrukturaAlternatywna");

        /// <summary>
        /// Each packaging count is 0 when its feature definition is not found; otherwise it reads
        /// the item's feature as an int.
        /// </summary>
        public int PcsPerBox => PcsPerBoxFDef==null ? 0 : Item.Features[PcsPerBoxFDef].GetValue<int>();

        public int BoxPerPallet => BoxPerPalletFDef == null ? 0 : Item.Features[BoxPerPalletFDef].GetValue<int>();

        public int PcsPerLayer => PcsPerLayerFDef == null ? 0 : Item.Features[PcsPerLayerFDef].GetValue<int>();

        public int LayerPerPallet => LayerPerPalletFDef == null ? 0 : Item.Features[LayerPerPalletFDef].GetValue<int>();

        /// <summary>
        /// Reads the flag from the source BOM of the order line and is false when the definition is
        /// missing.
        /// </summary>
        public bool IsAlternativeBom => IsAlternativeFDef != null && WorkOrderLine.SourceBOM.Features[IsAlternativeFDef].GetValue<bool>();

        /// <summary>
        /// A zero id gives a new unsaved WorkOrder on every read, which is never cached. Any other
        /// id is loaded once and kept in _workOrder. Setting WorkOrderId alone keeps the cached
        /// order, so change orders through this setter, which keeps the id and the cache in step.
        /// </summary>
        public WorkOrder WorkOrder
        {
            get =>
                WorkOrderId == DbObject.ZeroId
                    ? new WorkOrder()
                    : _workOrder ??
                      (_workOrder = DbObject<WorkOrder>.GetOrCreate(WorkOrderId));
            set
            {
                _workOrder = value;
                WorkOrderId = _workOrder?.Id ?? DbObject.ZeroId;
            }
        }

        /// <summary>
        /// Falls back to an empty line when the order has none, so callers need no null check.
        /// </summary>
        public WorkOrderLine WorkOrderLine=>(WorkOrder.WorkOrderLine??new WorkOrderLine());

        /// <summary>
        /// Uses WorkOrder.WorkOrderLine directly, not the fallback above, for a saved order.
        /// </summary>
        public Item Item => WorkOrder.IsNew ? new Item() : WorkOrder.WorkOrderLine.Item;
        public bool IsSetOrder => WorkOrder.WorkOrderType != null && WorkOrder.WorkOrderType.Symbol == SetDocumnetType;

        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case WorkOrderStepNo:
                        return "Zeskanuj kod zlecenia";

                }
                return base.StepInfo;
            }
        }

        /// <summary>
        /// Looks up a local bool feature on WorkOrder, and creates and saves it if it does not
        /// exist yet, so the first read can write to the database.
        /// </summary>
        public static FeatureDef IsClosedFDef
        {
            get
            {
                if (_isClosedFDef != null)
                {
                    return _isClosedFDef;
                }
                _isClosedFDef = FeatureDef.Get(typeof(WorkOrder), "IsClosed");
                if (_isClosedFDef != null)
                {
                    return _isClosedFDef;
                }
                _isClosedFDef = FeatureDef.Create(FeatureDefKind.Local, typeof(WorkOrder), typeof(bool),
                    "IsClosed");
                _isClosedFDef.Save();
                return _isClosedFDef;
            }
        }

        /// <summary>
        /// Same lookup-or-create pattern as IsClosedFDef, as an int feature on Package.
        /// </summary>
        public static FeatureDef IssueQtyFDef
        {
            get
            {
                if (_issueQtyFDef != null)
                {
                    return _issueQtyFDef;
                }
                _issueQtyFDef = FeatureDef.Get(typeof(Package), "IssueQty");
                if (_issueQtyFDef != null)
                {
                    return _issueQtyFDef;
                }
                _issueQtyFDef = FeatureDef.Create(FeatureDefKind.Local, typeof(Package), typeof(int),
                    "IssueQty");
                _issueQtyFDef.Save();
                return _issueQtyFDef;
            }
        }
        /// <summary>
        /// Only looks the definition up and never creates it. A null result is stored as null, so
        /// the lookup runs again on the next read.
        /// </summary>
        public static FeatureDef DoneFDef =>
            _doneFDef ?? (
                _doneFDef = FeatureDef.Get(typeof(Package), "Zakonczona"));

        /// <summary>
        /// Looks up or creates the DateTime start-time feature on WorkOrder. SetStarted writes it,
        /// and Valid reads it.
        /// </summary>
        public static FeatureDef WoStartFDef
        {
            get
            {
                if (_woStartFDef != null)
                {
                    return _woStartFDef;
                }
                _woStartFDef = FeatureDef.Get(typeof(WorkOrder), "WOStart");
                if (_woStartFDef != null)
                {
                    return _woStartFDef;
                }
                _woStartFDef = FeatureDef.Create<WorkOrder, DateTime>("WOStart");
                _woStartFDef.Save();
                return _woStartFDef;
            }
        }

        public static FeatureDef WoStopFDef
        {
            get
            {
                if (_woStopFDef != null)
                {
                    return _woStopFDef;
                }
                _woStopFDef = FeatureDef.Get(typeof(WorkOrder), "WOStop");
                if (_woStopFDef != null)
                {
                    return _woStopFDef;
                }
                _woStopFDef = FeatureDef.Create<WorkOrder, DateTime>("WOStop");
                _woStopFDef.Save();
                return _woStopFDef;
            }
        }

        /// <summary>
        /// A null from the script lookup is not cached, so the lookup is retried on each read until
        /// a script is found.
        /// </summary>
        public static UiScript MesScriptAction => 
            _mesScriptAction ?? (_mesScriptAction = ActionScript.Get(ProductName, Settings.Instance.MesScriptName)?.UiScript);

        /// <summary>
        /// Runs Valid on every read, so the error text always reflects the current step and order.
        /// </summary>
        public override string StepError
        {
            get { return Valid().ToString(); }
        }

        /// <summary>
        /// The device name keys per-device user data. WorkOrderInput.Save uses it to clear stored
        /// line data.
        /// </summary>
        public static string SessionKey => DeviceConfig.Current.Name;

        /// <summary>
        /// Sums IssueQty over the output issues once; issues added later are not counted on this
        /// instance.
        /// </summary>
        public decimal OutIssueQty =>
            _outIssueQty ?? (_outIssueQty =
                WorkOrder.Issues.Where(iss => iss.Output).Sum(iss => iss.IssueQty)) ?? 0;

        /// <summary>
        /// Turns a document type code into its display name; unknown codes give an empty string.
        /// </summary>
        public static string GetDocumentTypeName(string documentType)
        {
            switch (documentType)
            {
                case SubProductDocumnetType:
                    return "Nastawy";
                case ProductDocumnetTypePwt:
                    return "Produkty";
                case SetDocumnetType:
                    return "Zestawy";
                case ProductDocuemntType:
                    return "Dokumenty";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Checks only at step 1, where the first error found stops the later checks. ZP orders
        /// then need a valid barcode. A ZPN draft with no start time gets no error: it sets
        /// DialogMsg so the user is asked whether to start the order.
        /// </summary>
        protected internal virtual Result Valid()
        {
            var result = new Result();
            if (CurrentStep == WorkOrderStepNo)
            {
                if (WorkOrder.IsNew)
                {
                    result.AddError(@"Błędne zlecenie " + ScanedCode);
                }

                if (result.Succeed)
                {
                    // A released or closed state, or an IsClosed feature set to true, counts as
                    // closed; the nullable cast treats an unset feature as open.
                    if (WorkOrder.WorkOrderType.Symbol != DocumentType)
                    {
                        result.AddError("Niepoprawna definicja zlecenia " + WorkOrder.Shortcut);
                    }
                    else if (WorkOrder.WorkOrderState == WorkOrderState.Released || WorkOrder.WorkOrderState == WorkOrderState.Closed || (bool?)WorkOrder.Features[IsClosedFDef].Value == true)
                    {
                        result.AddError("Zlecenie zostało zamknięte");
                    }
                    else
                    {
                        switch (DocumentType)
                        {
                            case ProductDocumnetTypePwt:
                                VerifyBarcode(result);
                                break;
                            case SubProductDocumnetType:
                                if (WorkOrder.WorkOrderState == WorkOrderState.Draft && WorkOrder.Features[WoStartFDef].Value == null)
                                {
                                    DialogMsg = "<h2><b>Zlecenie nieuruchomione <br/> Czy uruchomić zlecenie?</b></h2>";
                                }

                                break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reloads the article so the kind and barcode are read fresh. Articles of the set-element
        /// kind (compared ignoring case) skip the check. Other articles need 13 characters once
        /// dashes are removed: a 15-character code with two dashes passes.
        /// </summary>
        private void VerifyBarcode(Result result)
        {
            var article = Item.Article;
            article.Reload(true);
            if (SetElementKind.Equals((string)article.NativeFeatures[KindFeatName].Value,
                StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            var barcode = article.Barcode.Replace("-", "");
            if (string.IsNullOrEmpty(barcode) || barcode.Length != 13)
            {
                result.AddError($"Nieprawidłowy kod paskowy towaru {Item.Article.Shortcut}");
            }
        }

        /// <summary>
        /// The setting must split on dots into exactly three parts. The first two form the type
        /// name passed to the executer, and the third is the method, called with the order, the
        /// lots shortcut and the result. A bad setting, no script, a failed run or non-string data
        /// gives an empty string or null.
        /// </summary>
        public string GetLotNumber(string lotsShortcut, Result result)
        {
            var methodName = Settings.Instance.GetLotMethodtName.Split('.');
            if (methodName.Length != 3)
            {
                return string.Empty;
            }
            var uiScript = MesScriptAction;
            if (uiScript == null)
            {
                return string.Empty;
            }
            var data = uiScript.Executer.Execute($"{methodName[0]}.{methodName[1]}", methodName[2], new object[] { WorkOrder,
                lotsShortcut, result });
            return data.Succeed ? data.Data as string : string.Empty;
        }

        /// <summary>
        /// Writes the database's current time to WOStart and saves it at once.
        /// </summary>
        public void SetStarted()
        {
            WorkOrder.Features[WoStartFDef].SetValue(Worm.Factory.DbNow).Save();
        }

        /// <summary>
        /// If there are no stocks, or not enough stock in total, it returns a successful result and
        /// setLot is never called. Otherwise lots are used earliest expiry first, each giving the
        /// smaller of its stock and what is still needed. Example: 10 needed, lots of 4 and 8 give
        /// setLot(first, 4) then setLot(second, 6); the remaining amount drops to -2 and the loop
        /// stops.
        /// </summary>
        protected Result SetLots(ILotData[] stocks, decimal issueQty, Action<string, decimal> setLot)
        {
            var result= new Result();
            if (!stocks.Any() ||
                stocks.Sum(s => s.AvaliableQty) < (double)issueQty)
            {
                return result;
            }
            decimal qtyToSell = issueQty;
            foreach (var stock in stocks
                .OrderBy(GetExpDate))
            {
                if (qtyToSell <= decimal.Zero)
                {
                    break;
                }

                var avQty = Convert.ToDecimal(stock.AvaliableQty);
                var qty = qtyToSell > avQty ? avQty : qtyToSell;
                // Subtracts the whole lot quantity, not just the part taken, so the remaining
                // amount can go negative, which ends the loop.
                qtyToSell -= avQty;
                setLot(stock.Shortcut, qty);
            }

            return result;
        }

        /// <summary>
        /// Loads the BOM line's stocks from the WIP store and records a shortage as an error. Only
        /// when there is no error does it add one LotIssue per allocated lot.
        /// </summary>
        protected void SetLots(BOMLine bomLine, Result result, decimal issueQty, WorkOrderIssue workOrderIssue)
        {
            var stocks = BomLineIssue.LoadStocks(bomLine, PwtStore).Cast<ILotData>().ToArray();
            if (!stocks.Any() || stocks.Sum(s => s.AvaliableQty) < (double)issueQty)
            {
                result.AddError($"Brak wystarczającej ilości składnika {bomLine.Shortcut} na magazynie produkcji w toku");
            }
            if (result.Succeed)
            {
                result.Append(SetLots(stocks, issueQty, (lotShortcut, qty) =>
                {
                    workOrderIssue.LotIssues.Add(new LotIssue()
                    {
                        LotGroupShortcut = lotShortcut,
                        Quantity = qty,
                        Item = workOrderIssue.Item
                    });
                }));
            }
            // The issue is saved even when a shortage error was added, and the save result is
            // merged into the same result.
            result.Append(workOrderIssue.Save());
        }

        /// <summary>
        /// When the shortcut matches, its yyMMdd prefix is the expiry date. A two-digit year parsed
        /// into the 1900s has 100 years added: 35 parses as 1935 and becomes 2035. Shortcuts that
        /// do not match use the lot's own date.
        /// </summary>
        private DateTime GetExpDate(ILotData lotData)
        {
            var match = _lotRegex.Match(lotData.Shortcut);
            if (match.Success && DateTime.TryParseExact(match.Groups["Data"].Value, "yyMMdd",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                if (date.Year < 2000)
                {
                    date = date.AddYears(100);
                }
                return date;
            }
            return lotData.Lot.Date;
        }

        /// <summary>
        /// Builds an issue from the current order, its line and the BOM line, copying direction,
        /// unit and store. It does not save; the caller must save it, as the SetLots overload for a
        /// BOM line does.
        /// </summary>
        public WorkOrderIssue CreateIssue(BOMLine bomLine, decimal issueQty, decimal scrapQty,string description=null)
        {
            var workOrderIssue = Worm.DbObject<WorkOrderIssue>.Create();
            var workOrder = WorkOrder;
            var workOrderLine = workOrder.WorkOrderLine;
            workOrderIssue.WorkOrderId = workOrder.Id;
            workOrderIssue.WorkOrderLineId = workOrderLine.Id;
            workOrderIssue.ItemId = bomLine.ItemId;
            workOrderIssue.BOMLineId = bomLine.Id;
            workOrderIssue.Output = bomLine.Output;
            workOrderIssue.Input = bomLine.Input;
            workOrderIssue.Um = bomLine.Item.Um;
            workOrderIssue.Store = bomLine.Store;
            workOrderIssue.Description = description;
            workOrderIssue.IssueQty = issueQty;
            workOrderIssue.ScrapQty = scrapQty;
            return workOrderIssue;
        }
    }
}
