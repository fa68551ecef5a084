/*
 * Represents one open paint campaign on a machine. It is a stored record holding the machine, the
 * paint, activator and thinner items, and lazily loaded child sets of lines, fills and scraps,
 * each keyed by the campaign Id. GetOrCreate finds the unfinished campaign for a machine or saves
 * a new one. Callers then add lines, fills and scraps, and each add saves its own new record.
 * Issue numbers tie the parts together: CurrentIssueNo is derived from the fills, SetIssueNo
 * stamps work order issues with "campaignId-issueNo", and Issues reads that prefix back. Cached
 * collections stay in memory until Clear resets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Core;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Lorvirix.Manufacture.Location;
using Worm;
using Worm.Settings;
using Worm.Ui.Core;

namespace Lorvirix.Priroren
{
    public class PaintCampaign : PaintBase<PaintCampaign>
    {
        #region Properties
        /// <summary>
        /// Nullable and excluded from insert and update by its attribute flags; a null FinishDate
        /// is what Get uses to pick the open campaign.
        /// </summary>
        [DbField(FieldFlags.Nullable | FieldFlags.ExcludeInsertUpdate)]
        public DateTime? StartDate { get; set; }
        [DbField(FieldFlags.Nullable | FieldFlags.ExcludeInsertUpdate)]
        public DateTime? FinishDate { get; set; }
        [DbField] public int MachineId { get; set; }
        [DbField] public int PaintUsableScrapId { get; set; }

        [DbField(FieldFlags.Nullable | FieldFlags.ExcludeInsertUpdate)]
        public int? PaintItemId { get; set; }
        [DbField(FieldFlags.Nullable | FieldFlags.ExcludeInsertUpdate)]
        public int? ActivatorItemId { get; set; }
        [DbField(FieldFlags.Nullable | FieldFlags.ExcludeInsertUpdate)]
        public int? ThinnerItemId { get; set; }

        private Item _paint;
        private Item _activator;
        private Item _thinner;
        public Item PaintItem
        {
            // Loads the item by PaintItemId on first read and caches it; assigning null stores
            // NullId, and assigning an item keeps the Id in step with the cache.
            get { return _paint ??= Get<Item>(PaintItemId); }
            set
            {
                _paint = value;
                PaintItemId = _paint != null ? _paint.Id : NullId;
            }
        }
        public Item ActivatorItem
        {
            get { return _activator ??= Get<Item>(ActivatorItemId); }
            set
            {
                _activator = value;
                ActivatorItemId = _activator != null ? _activator.Id : NullId;
            }
        }
        public Item ThinnerItem
        {
            get { return _thinner ??= Get<Item>(ThinnerItemId); }
            set
            {
                _thinner = value;
                ThinnerItemId = _thinner != null ? _thinner.Id : NullId;
            }
        }

        private Hydra.Enova.StoreDocumentLine _paintUsableScrap;
        public Hydra.Enova.StoreDocumentLine PaintUsableScrap => _paintUsableScrap ??= Get<Hydra.Enova.StoreDocumentLine>(PaintUsableScrapId);
        /// <summary>
        /// Falls back to 0 when no store line is found for PaintUsableScrapId.
        /// </summary>
        public double PaintUsableScrapQty => PaintUsableScrap?.Quantity ?? 0;
        /// <summary>
        /// An empty LotGroup stands in when the store line or its lot group is missing, so the
        /// result is that object's Shortcut rather than an exception.
        /// </summary>
        public string PaintUsableScrapShortcut => (PaintUsableScrap?.LotGroup ?? new Hydra.Enova.LotGroup()).Shortcut;
        /// <summary>
        /// Static and backed by a global setting under one key, so it is shared by every campaign;
        /// "Farby" is returned when nothing is stored.
        /// </summary>
        public static string ArticleGroupFeature { get => Setting.GetValue("Priroren.ArticleGroupFeature", "Farby"); set => Setting.SetValue("Priroren.ArticleGroupFeature", value); }

        private Machine _machine;
        public Machine Machine
        {
            get { return _machine ??= Get<Machine>(MachineId); }
            set
            {
                _machine = value;
                // On null, Machine stores ZeroId, while the item setters above store NullId.
                MachineId = _machine == null ? ZeroId : _machine.Id;
            }
        }

        private DbSet<PaintScrap> _scraps;
        /// <summary>
        /// Loads every PaintScrap with this campaign Id once; the same set is reused until Clear
        /// drops it.
        /// </summary>
        public DbSet<PaintScrap> Scraps =>_scraps ??= Where<PaintScrap>(paintScrap => paintScrap.PaintCampaignId == Id).Load();
        /// <summary>
        /// Rebuilt from Scraps on every read, unlike NotIssuedLines, which is cached.
        /// </summary>
        public List<PaintScrap> NotIssuedScraps => Scraps.Where(fl => !fl.Issue.HasValue).ToList();
        private DbSet<PaintLine> _lines;
        /// <summary>
        /// Ordered by OrdinalNo, so FirstLine and the first-not-done lookup in CurrentLine follow
        /// ordinal order.
        /// </summary>
        public DbSet<PaintLine> Lines => _lines ??= Where<PaintLine>(pl => pl.PaintCampaignId == Id).OrderBy(l => l.OrdinalNo).Load();
        private List<PaintLine> _notIssuedLines;
        /// <summary>
        /// Cached on first read and settable; it is not refreshed when Lines changes until it is
        /// reassigned or Clear runs.
        /// </summary>
        public List<PaintLine> NotIssuedLines { get => _notIssuedLines ??= Lines.Where(fl => !fl.Issue.HasValue).ToList(); set => _notIssuedLines = value; }

        private DbSet<PaintFill> _fills;
        public DbSet<PaintFill> Fills => _fills ??= Where<PaintFill>(pl => pl.PaintCampaignId == Id).Load();
        public List<PaintFill> NotIssuedFills => Fills.Where(fl => !fl.Issue.HasValue).ToList();

        /// <summary>
        /// Returns a new unsaved PaintLine when there are no lines, so callers never get null.
        /// </summary>
        public PaintLine FirstLine => Lines.FirstOrDefault() ?? new PaintLine();
        public int? CurrentLineId { get; set; }
        public PaintLine CurrentLine
        {
            get
            {
                // Without CurrentLineId, the current line is the first one not done; with it, the
                // line with that Id. Either miss yields a new PaintLine.
                var line = !CurrentLineId.HasValue
                    ? Lines.FirstOrDefault(l => !l.IsDone)
                    : Lines.FirstOrDefault(l => l.Id == CurrentLineId.Value);
                line ??= new PaintLine();
                return line;
            }
            // Only the Id is kept; each read resolves it again against Lines.
            set => CurrentLineId = value.Id;
        }

        public int CurrentIssueNo
        {
            get
            {
                // Max over the nullable Issue skips nulls and gives null when no fill has an
                // issue, hence the 0. Example: if the highest fill issue is 2, an unfinished
                // campaign reports 3 and a finished one reports 2.
                var issueNo = Fills.Max(f => f.Issue) ?? 0;
                return issueNo + (FinishDate.HasValue ? 0 : 1);
            }
        }

        public List<WorkOrderIssue> Issues
        {
            // Gathers distinct issues from the lines' work order lines and keeps those whose issue
            // feature, split on '-', starts with this Id. A missing value counts as "0-0".
            // Example: "15-3" matches campaign 15.
            get => Lines.Select(pl => pl.WorkOrderLine).SelectMany(wol => wol.Issues).Distinct().Where(iss => Convert.ToInt32((((string)iss.Features[IssueFeatDef].Value) ?? "0-0").Split('-')[0]) == Id).ToList();
        }

        [DbField("ShiftEmployee", int.MaxValue)]
        private byte[] _shiftEmployeeBytes; //kto teraz maluje zmiana 1,2,3

        /// <summary>
        /// Deserialized copy of _shiftEmployeeBytes; OnBeforeSave writes it back to the bytes.
        /// </summary>
        private List<ShiftEmplyee> _shiftEmployee;


        public List<ShiftEmplyee> ShiftEmployee
        {
            get
            {
                // Deserializes once. Null or empty bytes are first replaced with a serialized
                // empty list, so there is always a payload to read.
                if (_shiftEmployee == null)
                {
                    if (_shiftEmployeeBytes == null || _shiftEmployeeBytes.Length == 0)
                        _shiftEmployeeBytes = UiHelper.Serialize(new List<ShiftEmplyee>());

                    _shiftEmployee = UiHelper.Deserialize<List<ShiftEmplyee>>(_shiftEmployeeBytes);
                }

                return _shiftEmployee;
            }
        }


        /// <summary>
        /// Prefers the current line's work order line when it exists and is not new, otherwise the
        /// first line's; the setter ignores any value assigned.
        /// </summary>
        public override WorkOrderLine WorkOrderLine
        {
            get
            {
                var current = CurrentLine.WorkOrderLine;
                if (current != null && !current.IsNew) return current;
                return FirstLine.WorkOrderLine;
            }

            set { }
        }
        #endregion

        #region Methods
        public Result AddScrap(ILot lot, PaintScrapType type, int quantity, PaintLine paintLine, Stock stock = null)
        {
            Result result = new Result();
            // Rejects a missing or unsaved line before any stock is moved.
            if (paintLine == null || paintLine.IsNew) return result.AddError("Brak wczytanej pozycji zlecenia");

            // Stock is moved only for a saved stock with type exactly Load, or for type
            // LoadUsable; any other type only records the scrap. The lot is cast to LotGroup, so
            // it must be one.
            if (stock != null && !stock.IsNew && type == PaintScrapType.Load)
            {
                result = type.HasFlag(PaintScrapType.Usable) ? PaintScrap.MoveToUsable((Hydra.Enova.LotGroup)lot, quantity, stock) :
                    Location.Move(stock.Location, null, Hydra.Enova.LotGroup.Get(stock.Ware, null), quantity, null);
            }
            else if (type == PaintScrapType.LoadUsable)
            {
                result = PaintScrap.MoveToUsable((Hydra.Enova.LotGroup)lot, quantity, stock);
            }

            // The scrap is added and saved whatever the movement returned; both outcomes are
            // merged into the returned Result.
            PaintScrap scrap = new PaintScrap(this, (Hydra.Enova.LotGroup)lot, type, quantity) { Line = paintLine };
            Scraps.Add(scrap);
            result.Append(scrap.Save());

            return result;
        }
        public Result AddLine(Schedule schedule, bool isInternal, int quantity)
        {
            // The next ordinal is the current maximum plus 1, or 1 when there are no lines.
            // Example: ordinals 1, 2 and 5 give 6.
            int ordinalNo = Lines.Any() ? Lines.Max(l => l.OrdinalNo) + 1 : 1;
            PaintLine line = new PaintLine(this, ordinalNo, schedule, isInternal) { Quantity = quantity };
            Lines.Add(line);
            return line.Save();
        }
        public Result RemoveLine(int lineid)
        {
            var line = Get<PaintLine>(lineid);
            Lines.Remove(line);
            // The whole Lines set is saved. Only when that succeeds and no lines or fills remain
            // are the paint, activator and thinner cleared and the campaign saved.
            var result = Lines.Save();

            if (result.Succeed && !Lines.Any() && !Fills.Any())
            {
                PaintItem = null;
                ActivatorItem = null;
                ThinnerItem = null;
                result.Append(Save());
            }
            return result;
        }
        public Result DuplicateLine(PaintLine paintLine, int toDoQty)
        {
            // Reuses the source line's OrdinalNo, so both lines share one ordinal; only the
            // quantity differs.
            PaintLine line = new PaintLine(this, paintLine.OrdinalNo, paintLine.Schedule, paintLine.IsInternal) { Quantity = toDoQty };
            Lines.Add(line);
            return line.Save();
        }
        public Result RemoveFill(int fillId, bool notReg)
        {
            var fill = Get<PaintFill>(fillId);
            Fills.Remove(fill);
            var result = Fills.Save();

            // The items are cleared only when the save succeeded, no fills remain, notReg is true
            // and no internal line is left.
            if (result.Succeed && !Fills.Any() && notReg && !Lines.Any(l => l.IsInternal))
            {
                PaintItem = null;
                ActivatorItem = null;
                ThinnerItem = null;
                result.Append(Save());
            }
            return result;
        }

        public Result AddFill(ILot paintLot, double paintQty, double activQty, double thinnerQty, double waterQty, int? shiftScrap = null)
        {
            // Same ordinal rule as AddLine, counted separately over the fills.
            int ordinalNo = Fills.Any() ? Fills.Max(l => l.OrdinalNo) + 1 : 1;
            PaintFill fill = new PaintFill(this, ordinalNo, (Hydra.Enova.LotGroup)paintLot, paintQty, activQty, thinnerQty, waterQty) { ShiftScrap = shiftScrap };
            Fills.Add(fill);
            return fill.Save();
        }

        public static PaintCampaign GetOrCreate(Machine machine)
        {
            // An existing open campaign is returned as is. A new one gets the machine and the
            // database time as StartDate and is saved right away.
            var c = Get(machine);
            if (c == null)
            {
                c = new PaintCampaign();
                c.Machine = machine;
                c.StartDate = Worm.Factory.DbNow;
            }
            if (c.IsNew)
            {
                c.Save();
            }
            return c;
        }
        /// <summary>
        /// Zwraca ostatnia kampanie malowania
        /// </summary>
        public static PaintCampaign Get(Machine machine)
        {
            return Get<PaintCampaign>(c => c.MachineId == machine.Id && c.FinishDate == null);
        }

        public double GetPaintScarpQty(int shift)
        {
            // For a shift other than the current issue number, scrap is the PaintQty summed over
            // fills whose ShiftScrap equals that shift. For the current one, it is the usable
            // scrap store line's quantity.
            if (CurrentIssueNo != shift)
                return Fills.Where(f => f.ShiftScrap == shift).Sum(f => f.PaintQty);
            return PaintUsableScrapQty;
        }
        public double GetPaintCoverage(int shift, bool net)
        {
            // A shift of 0 takes every line and fill; any other value keeps only those with that
            // Issue.
            List<PaintLine> lines = Lines.ToList();
            if(shift!=0)
                lines = lines.Where(pl => pl.Issue == shift).ToList();
            double m2 = lines.Sum(l => l.OkM2 + l.ScrapM2 + l.SecondM2);
            List<PaintFill> fills = Fills.ToList();
            if(shift!=0)
                fills = fills.Where(pf => pf.Issue == shift).ToList();
            // Net uses PaintQty only; otherwise TotalQty counts all components. Example: fills
            // totalling 12, scrap 2 and 50 m2 give 0.2. If either amount is not positive, the
            // result is 0.
            double usedPaintQty = fills.Sum(f=> net ? f.PaintQty : f.TotalQty) - GetPaintScarpQty(shift);
            if(usedPaintQty > 0 && m2 > 0)
            return usedPaintQty / m2;
            return 0;
        }
        #endregion

        #region Steps
        protected override void OnAfterDelete(Result result)
        {
            base.OnAfterDelete(result);
            // Child scraps, lines and fills are deleted only after the campaign delete succeeds,
            // and their results are merged into the same Result.
            if (!result.Succeed) return;
            result.Append(Scraps.Delete());
            result.Append(Lines.Delete());
            result.Append(Fills.Delete());
        }
        public WorkOrderIssue AddInputIssue(BOMLine bomLine, WorkOrderLabor labor, string lotShortcut, string um, int category, PaintLine paintLine, Result result, bool complete = true, bool save = true)
        {
            // The issue takes the labor quantity and is stamped with this campaign's issue number
            // and the line Id. The category is stored plus one, so 0 becomes 1. It is saved only
            // when save is true, with errors appended to the caller's result.
            var issue = WorkOrder.CreateIssue(bomLine, labor.LaborQty, 0M, labor, lotShortcut, um);
            SetIssueNo(issue, paintLine);
            issue.Features[CategoryFeatDef].Value = category + 1;
            issue.Features[CompleteFeatDef].Value = complete;
            if (save)
                result.Append(issue.Save());
            return issue;
        }

        public void ChangeIsDone(int lineId, int scrapQty, int secondQty)
        {
            // An unknown line Id is ignored. IsDone is toggled rather than set, and FinishDate is
            // refreshed on every toggle.
            var l = this.Lines.Get(lineId);
            if (l == null) return;
            l.ScrapQty = scrapQty;
            l.SecondQty = secondQty;
            l.IsDone = !l.IsDone;
            l.FinishDate = Worm.Factory.DbNow;
            l.Save();
        }

        public void SetIssueNo(WorkOrderIssue issue, PaintLine paintLine)
        {
            // Example: campaign 15 on issue 3 writes "15-3", which Issues parses back by its first
            // part.
            issue.Features[IssueFeatDef].Value = string.Format("{0}-{1}", Id, CurrentIssueNo);
            issue.Features[PaintLineIdFeatDef].Value = paintLine.Id;
        }

        /// <summary>
        /// zapisanie serializowanej tablicy pracownicy dla zmian
        /// </summary>
        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            // Reading ShiftEmployee also loads it from the stored bytes if it was never touched,
            // so the bytes saved match the list.
            _shiftEmployeeBytes = UiHelper.Serialize(ShiftEmployee);
        }
        public override void Clear()
        {
            // Only the child collection caches are dropped here, so the next access reloads them
            // from the database.
            base.Clear();
            _lines = null;
            _scraps = null;
            _fills = null;
            _notIssuedLines = null;
        }
        #endregion
    }
    /// <summary>
    /// One entry of the serialized shift list: a shift number and the name of the employee painting
    /// on it.
    /// </summary>
    public class ShiftEmplyee
    {
        public int Shift;
        public string Employee;

        public ShiftEmplyee()
        {

        }

        public ShiftEmplyee(int shift, string employeeName)
        {
            Shift = shift;
            Employee = employeeName;
        }
    }
}
