/*
 * Backs the paint-campaign screens for the machine this device is configured for. It reads the
 * campaign and its current line from PaintCampaign, and keeps the operator's unsaved quantities in
 * per-machine user data. Work order, sales order and article are reached by following
 * CurrentPaintLine to its WorkOrderLine and then its SalesOrderLine, with an empty object
 * substituted at each missing link so the view can still render. Registered quantities live
 * outside the campaign lines, so CanRemove and TotalScrapQty add them to what the lines already
 * record.
 */
namespace Logistyka.Web.Models.Campaign
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using ClientCenter;
    using Hydra.Core;
    using Hydra.Enova;
    using Logistyka.Web.Extensions;
    using Lorvirix.Priroren;
    using Lorvirix.Manufacture.Business;
    using PaintLine = Lorvirix.Priroren.PaintLine;

    public abstract class CampaignBase : Message
    {
        private SalesOrderLine _salesOrderLine;
        private int? _wolLp;
        private PaintCampaign _campaign;

        private const string KeyPrefix = "Priroren.";
        protected const string QtyKey = KeyPrefix + "Qty";
        protected const string QueueKey = KeyPrefix + "Queue.Value";
        protected const string FromCategoryKey = KeyPrefix + "FromCategory";

        /// <summary>
        /// All user-data keys are grouped under the default machine's shortcut, so two devices set
        /// to the same machine share ToPaintQty and the registered quantities.
        /// </summary>
        internal static string SessionKey => DeviceConfig.Current.DefaultMachine.Shortcut;

        [Display(Name = "Ilość do wykonania")] public int ToDoQty => this.CurrentPaintLine.ToDoQty;

        [Display(Name = "Ilość docelowa")]
        public int ToPaintQty
        {
            get => UserData.GetValue(SessionKey, $"{QtyKey}[ToPaint].Value", 0);
            set => UserData.SetValue(SessionKey, $"{QtyKey}[ToPaint].Value", value);
        }

        [Display(Name = "Ilość Gat I")]
        public int OkQty
        {
            get => GetRegisterQty(ProductCategory.God);
            set => SetRegisterQty(ProductCategory.God, value);
        }

        [Display(Name = "Ilość Gat II")]
        public int SecondQty
        {
            get => GetRegisterQty(ProductCategory.Second);
            set => SetRegisterQty(ProductCategory.Second, value);
        }

        [Display(Name = "Ilość złom")]
        public int ScrapQty
        {
            get => GetRegisterQty(ProductCategory.Scrap);
            set => SetRegisterQty(ProductCategory.Scrap, value);
        }

        /// <summary>
        /// Adds the session scrap to the scrap already recorded on campaign lines that have no
        /// Issue yet.
        /// </summary>
        public int TotalScrapQty => this.ScrapQty + this.Campaign.Lines.Where(sc => !sc.Issue.HasValue).Sum(sc => sc.ScrapQty);

        /// <summary>
        /// Each category gets its own entry named after the enum value, e.g.
        /// Priroren.Qty[Scrap].Value, and a missing entry reads as 0.
        /// </summary>
        protected static int GetRegisterQty(ProductCategory category) =>
            UserData.GetValue(SessionKey, $"{QtyKey}[{category}].Value", 0);

        private static void SetRegisterQty(ProductCategory category, int value) =>
            UserData.SetValue(SessionKey, $"{QtyKey}[{category}].Value", value);

        public SalesOrderLine SalesOrderLine => this._salesOrderLine ?? (this._salesOrderLine = this.WorkOrderLine.SalesOrderLine);

        public string SalesOrderShortcut => $"{this.SalesOrderLine.MainDocument.Shortcut}({this.SalesOrderLine.OrdinalNo})";

        public string WorkOrderShortcut => $"{this.WorkOrderLine.WorkOrder.Shortcut}({this.WolLp})";

        public static Machine Machine => DeviceConfig.Current.DefaultMachine;

        /// <summary>
        /// Computed once per instance from the work order line and reused on later reads.
        /// </summary>
        public int WolLp => this._wolLp ?? (int) (this._wolLp = this.WorkOrderLine.GetOrdinalNo());

        public IArticle Article => this.SalesOrderLine.Article ?? new Article();

        public WorkOrderLine WorkOrderLine => this.CurrentPaintLine.WorkOrderLine ?? new WorkOrderLine();

        public PaintLine CurrentPaintLine
        {
            get => this.Campaign.CurrentLine ?? new PaintLine();
            protected set => this.Campaign.CurrentLine = value;
        }

        public int? CurrentLineId
        {
            get => this.Campaign.CurrentLineId;
            set => this.Campaign.CurrentLineId = value;
        }

        /// <summary>
        /// Loaded on first use and kept for the instance's lifetime, while the static
        /// GetSortedLines and GetCampaign query again on every call.
        /// </summary>
        public PaintCampaign Campaign => this._campaign ?? (this._campaign = GetCampaign());

        public IEnumerable<PaintLine> SortedLines => GetSortedLines(true);

        [Display(Name = "Kolejka pozycji")]
        public IEnumerable<PaintLine> AllSortedLines => GetSortedLines(false);

        /// <summary>
        /// Returns the not-issued lines with the unfinished ones first by ascending OrdinalNo,
        /// followed by the done ones by descending OrdinalNo.
        /// </summary>
        public static IEnumerable<PaintLine> GetSortedLines(bool limit)
        {
            var allLines = GetCampaign().NotIssuedLines.ToArray();
            var doneLines = allLines.Where(pl => pl.IsDone).ToArray();
            var toRemove = doneLines;
            if (limit)
            {
                var isDoneLimit = Settings.Instance.IsDoneLinesLimit;
                if (isDoneLimit == 0)
                    toRemove = new PaintLine[0];
                else if (isDoneLimit > 0)
                    toRemove = doneLines.Take(isDoneLimit).ToArray();
            }

            return allLines.Except(doneLines).OrderBy(pl => pl.OrdinalNo).Concat(toRemove.OrderByDescending(pl => pl.OrdinalNo));
        }

        public bool CanRemove(PaintLine paintLine)
        {
            // Only the current, unfinished line has quantities pending in user data, so only for
            // that line are the session values added to the line's own.
            var isCurrent = paintLine.Campaign.CurrentLine?.Id == paintLine.Id && !paintLine.IsDone;
            var okQty = isCurrent ? paintLine.OkQty + this.OkQty : paintLine.OkQty;
            var secondQty = isCurrent ? paintLine.SecondQty + this.SecondQty : paintLine.SecondQty;
            var scrapQty = isCurrent ? paintLine.ScrapQty + this.ScrapQty : paintLine.ScrapQty;
            // A line is removable only when no good, second-grade or scrap quantity would be lost.
            return okQty == 0 && secondQty == 0 && scrapQty == 0;
        }

        public static PaintCampaign GetCampaign() => PaintCampaign.Get(Machine) ?? new PaintCampaign();
    }
}
