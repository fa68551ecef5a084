/*
 * Drives the line-unload step of a painting campaign, for the campaign's current paint line.
 * Register records sheet counts per product category in session data, and on internal lines it
 * also moves sheets from the load location into a temporary issue location. Moved sheets are
 * queued in a serialized session string, and a negative count arms a category swap. Save books the
 * labor for good sheets and scrap; on internal lines it also builds output documents from the
 * queued sheets and an input issue whose cost is those documents' net value, then prints labels.
 * ChangeIsDone books second-grade sheets in the same way and then closes or removes the line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Core;
using Hydra.Enova;
using Lorvirix.Priroren;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Worm.Authentication;
using Worm.Features;
using Worm.Ui.Core.Reports;
using Logistyka.Web.Extensions;
using Location = Lorvirix.Manufacture.Location.Location;
using Employee = Lorvirix.Manufacture.Business.Employee;

namespace Logistyka.Web.Models.Campaign
{
    /// <summary>
    /// Rozładunek linii
    /// </summary>
    public sealed class LineUnload : CampaignStepBase
    {
        public const int LastStepNo = 1;
        public const int PrintStepNo = 2;
        public const int ToPaintQtyStepNo = 3;

        /// <summary>
        /// Backing field for AvalValues; null until a negative Register call fills it.
        /// </summary>
        IEnumerable<ProductCategory> _avalValues;

        /// <summary>
        /// The base step receives LastStepNo as its step limit value.
        /// </summary>
        public LineUnload()
            : base(LastStepNo)
        {
        }

        /// <summary>
        /// Settable holder for an issue id; nothing in this class reads or writes it.
        /// </summary>
        public int LastIssueId { get; set; }

        /// <summary>
        /// Tells whether the current paint line is internal, which decides if Register moves stock
        /// and if Save and ChangeIsDone build documents.
        /// </summary>
        public bool IsInternal
        {
            get
            {
                return CurrentPaintLine.IsInternal;
            }
        }

        /// <summary>
        /// Resolved on every read from the configured setting, so a changed setting takes effect
        /// without restarting the step.
        /// </summary>
        static Location TempLocation
        {
            get
            {
                return Location.Get(Settings.Instance.PrirorenTempIssueLocation);
            }
        }

        /// <summary>
        /// True only when the campaign has a saved current line whose remaining quantity has
        /// reached zero or less; a missing or unsaved line counts as not issued.
        /// </summary>
        public bool IsCurrentIssued
        {
            get
            {
                var currentLine = Campaign.CurrentLine;
                if (currentLine == null || currentLine.IsNew) return false;
                return currentLine.ToDoQty <= 0;
            }
        }

        /// <summary>
        /// Categories offered as swap targets; an empty list is returned instead of null so callers
        /// can enumerate it safely.
        /// </summary>
        public IEnumerable<ProductCategory> AvalValues
        {
            get
            {
                return _avalValues ?? new List<ProductCategory>();
            }
            set
            {
                _avalValues = value;
            }
        }

        /// <summary>
        /// Kategoria, którą chcemy zamienić na drugim gacie (skąd czerpiemy szkło na GII)
        /// </summary>
        public static ProductCategory FromCategory
        {
            // Reads the pending swap source that a negative Register call stores;
            // ProductCategory.None means no swap is pending.
            get
            {
                return UserData.GetValue(SessionKey, FromCategoryKey, ProductCategory.None);
            }
        }

        /// <summary>
        /// Advances one step unless the step is already at LastStepNo.
        /// </summary>
        public void MoveNext()
        {
            if (CurrentStep != LastStepNo)
                CurrentStep++;
        }

        /// <summary>
        /// Session totals are keyed as "{QtyKey}[{category}].Value". A positive qty without a
        /// source adds to the category's total, with a source it moves qty from that source to the
        /// category, and a negative qty only arms a swap without changing any total. A call whose
        /// new total would be negative does nothing except the print check below.
        /// </summary>
        public Result Register(ProductCategory category, int qty, ProductCategory fromCategory)
        {
            var result = new Result();

            var currentQty = GetRegisterQty(category);
            // Once first-grade sheets reach the quantity to paint, further positive counts are
            // ignored and an empty successful result is returned.
            if ((int)category == (int)ProductCategory.First && currentQty == ToPaintQty && qty > 0)
                return result;

            if (qty + currentQty >= 0)
            {
                if (qty > 0)
                {
                    if (fromCategory == ProductCategory.None)
                    {
                        // Only internal lines move physical sheets; for other lines the count is
                        // just recorded.
                        if (IsInternal)
                        {
                            result.Append(MoveFromLocation(qty, category));
                        }
                        // The total is stored only after a successful move, so a failed move
                        // leaves the session count unchanged.
                        if (result.Succeed)
                        {
                            UserData.SetValue(SessionKey, string.Format("{0}[{1}].Value", QtyKey, category), qty + currentQty);
                        }
                    }
                    else //Zamieniamy
                    {
                        // Swap: qty is taken from the source category and added to the target. For
                        // example, 5 second-grade sheets with 2 of them swapped to first grade
                        // give second 3 and first 2 plus the earlier first total.
                        UserData.SetValue(SessionKey, string.Format("{0}[{1}].Value", QtyKey, fromCategory), (-qty + GetRegisterQty(fromCategory)));
                        UserData.SetValue(SessionKey, string.Format("{0}[{1}].Value", QtyKey, category), qty + currentQty);
                        // Relabels the matching queued sheets so the stock queue agrees with the
                        // swapped totals, and the next line clears the pending swap.
                        ReplaceInQueue(fromCategory, category);
                        UserData.SetValue(SessionKey, FromCategoryKey, ProductCategory.None);
                    }
                }
                if (qty < 0)
                {
                    // Every category except the one being corrected and None is offered as a swap
                    // target, and the corrected category becomes the swap source for the next
                    // positive call.
                    AvalValues = Enum.GetValues(typeof(ProductCategory)).OfType<ProductCategory>().Except(new[] { category, ProductCategory.None });
                    UserData.SetValue(SessionKey, FromCategoryKey, category);
                }
            }

            // Each positive second-grade registration with a configured printer creates an input
            // issue for the output item and prints one label per sheet, so qty 3 gives 3 copies.
            if (category == ProductCategory.Second && qty > 0 && result.Succeed && !string.IsNullOrWhiteSpace(DeviceConfig.Current.Printer1))
            {
                var paintLine = CurrentPaintLine;
                var wol = paintLine.WorkOrderLine;
                var issueBl = wol.BOM.ItemLines.FirstOrDefault(it => it.Output);
                if (issueBl == null)
                {
                    return result.AddError("Brak składnika wyjściowego w strukturze '" + wol.BOM.Shortcut + "' zlecenia '" + wol.WorkOrder.Shortcut + "'");
                }
                // Added to the second-grade input store; the issue carries qty as its labor
                // quantity.
                var issue = Campaign.AddInputIssue(issueBl, new WorkOrderLabor() { LaborQty = qty }, issueBl.Item.Article.Barcode, Settings.Instance.LocationOperationUm, 1, paintLine, result, true, false);
                issue.Store = Settings.PrirorenInputSecondStore;
                result.Append(PrintLabel(issue, null, (short)qty));
            }

            return result;
        }


        /// <summary>
        /// QueueSheets returns a freshly parsed list, so the changed entry has to be written back
        /// through the setter to persist. Only the most recent entry of the source category is
        /// relabeled.
        /// </summary>
        void ReplaceInQueue(ProductCategory fromCategory, ProductCategory category)
        {
            var sheetQueue = QueueSheets;
            if (!sheetQueue.Any()) return;
            var last = sheetQueue.LastOrDefault(qs => qs.Category == fromCategory);
            if (last == null) return;
            last.Category = category;
            QueueSheets = sheetQueue;
        }

        /// <summary>
        /// Appends one entry and writes the whole queue back, because the getter's list is a copy.
        /// </summary>
        void AddToQueue(ProductCategory category, int qty, string lot)
        {
            var sheetQueue = QueueSheets;
            sheetQueue.Add(new SheetQueueItem(category, qty, LotGroup.Get(lot)));
            QueueSheets = sheetQueue;
        }

        /// <summary>
        /// clearAll empties the queue; otherwise only second-grade entries are kept, since those
        /// are issued later by ChangeIsDone rather than by Save.
        /// </summary>
        static void ClearQueue(bool clearAll)
        {
            UserData.SetValue(SessionKey, QueueKey,
                clearAll
                    ? string.Empty
                    : string.Join("|", QueueSheets.Where(qs => qs.Category == ProductCategory.Second).Select(qs => string.Format("{0};{1};{2}", qs.Category, qs.Qty, qs.Lot.Shortcut))));
        }

        /// <summary>
        /// createSession false runs the save inside the caller's transaction instead of opening a
        /// new one.
        /// </summary>
        public Result Save(Employee employee, bool complete = true, bool createSession = true)
        {
            if (!createSession)
            {
                return SaveInternal(employee, complete);
            }
            return HmSystemExtensions.InvokeInTransaction(() => SaveInternal(employee, complete));
        }

        /// <summary>
        /// The registered good and scrap quantities come from this step's counters when the current
        /// line is the first unfinished line, otherwise from the values already stored on the line.
        /// </summary>
        Result SaveInternal(Employee employee, bool complete)
        {
            var result = new Result();
            // The barcode is the database time as day, hour, minute, second and milliseconds
            // followed by the employee id padded to three digits, so employee 7 ends the code with
            // "007".
            var barcode = string.Format("{0:ddHHmmssfff}{1:D3}", Factory.DbNow, employee.Id);
            var paintLine = Campaign.CurrentLine;
            var isCurrentFirstLine = IsCurrentFirstLine;
            var registerOk = isCurrentFirstLine ? OkQty : paintLine.OkQty;
            if (registerOk > 0)
            {
                var registerScrap = isCurrentFirstLine ? ScrapQty : paintLine.ScrapQty;
                // Internal lines book scrap as a separate labor below, so the main labor gets zero
                // scrap for them.
                var ipLabor = CreateLabor(employee, paintLine, registerOk, paintLine.IsInternal ? 0 : registerScrap, result);
                if (paintLine.IsInternal && registerScrap > 0)
                {
                    CreateLabor(employee, paintLine, 0, registerScrap, result, "COLORIOMO - ZŁOM");
                }
                if (result.Succeed && paintLine.IsInternal)
                {
                    var wol = ipLabor.WorkOrderLine;
                    var issueBl = wol.BOM.ItemLines.FirstOrDefault(it => it.Output);
                    if (issueBl == null)
                    {
                        result.AddError("Brak składnika wyjściowego w strukturze '" + wol.BOM.Shortcut + "' zlecenia '" + wol.WorkOrder.Shortcut + "'");
                    }

                    if (result.Succeed)
                    {
                        // Queued good and scrap sheets are issued from the temporary location; the
                        // returned Data holds the summed net value of the created store documents.
                        var outputDocResult = CreateOutputDocument(ipLabor, new[] { ProductCategory.God, ProductCategory.Scrap }, true, paintLine);
                        // Each lot of queued scrap sheets becomes one painting scrap record with
                        // the summed quantity.
                        foreach (var group in QueueSheets.Where(qs => qs.Category == ProductCategory.Scrap).GroupBy(qs => qs.Lot))
                        {
                            result.Append(Campaign.AddScrap(group.Key, PaintScrapType.Painting, group.Sum(qs => qs.Qty), Campaign.CurrentLine));
                        }

                        result.Append(outputDocResult);
                        if (result.Succeed)
                        {
                            // Good and scrap entries are now issued; only second-grade entries
                            // stay queued.
                            ClearQueue(false);
                            var requirementCost = Convert.ToDecimal(outputDocResult.Data);
                            var issue = Campaign.AddInputIssue(issueBl, ipLabor, barcode, Settings.Instance.LocationOperationUm, 0, paintLine, result, complete, true);
                            // The store comes from the output article's feature when it holds a
                            // Store, otherwise from the default input store.
                            issue.Store = issueBl.Item.Article.NativeFeatures[Settings.PrirorenInputStoreFDef].Value as Store ?? Settings.PrirorenInputStore;
                            issue.Cost = requirementCost;
                            issue.Save();
                            // The next issue number is the highest fill issue plus one; with no
                            // numbered fills it becomes 1.
                            var issueNo = Campaign.Fills.Max(f => f.Issue).GetValueOrDefault() + 1;
                            // Every scrap not yet issued is tied to this issue so later documents
                            // do not pick it up again.
                            foreach (var paintScrap in Campaign.NotIssuedScraps)
                            {
                                paintScrap.SetIssued(issueNo);
                                paintScrap.IssueId = issue.Id;
                                paintScrap.Save();
                            }
                            result.Data = issue.Id;
                            if (result.Succeed && !string.IsNullOrWhiteSpace(DeviceConfig.Current.Printer1))
                            {
                                // Two label copies are printed for the output issue.
                                result.Append(PrintLabel(issue, null, 2));
                            }
                        }
                    }
                }
            }

            // The step's counters are added to the line only for the first unfinished line,
            // matching where registerOk was taken from; the line is saved in every case.
            if (isCurrentFirstLine)
            {
                paintLine.OkQty += registerOk;
                paintLine.ScrapQty += ScrapQty;
                paintLine.SecondQty += SecondQty;
            }
            paintLine.Save();
            return result;
        }

        /// <summary>
        /// Compares ids with the first unfinished line; when every line is done, the comparison is
        /// made against a new PaintLine's Id.
        /// </summary>
        bool IsCurrentFirstLine
        {
            get
            {
                return Campaign.CurrentLine.Id == (Campaign.Lines.FirstOrDefault(l => !l.IsDone) ?? new PaintLine()).Id;
            }
        }

        /// <summary>
        /// Sheets are taken in order from the loaded stocks until qty is covered. For example, qty
        /// 10 over stocks of 6 and 8 moves 6 from the first and 4 from the second.
        /// </summary>
        Result MoveFromLocation(int qty, ProductCategory category)
        {
            var result = new Result();
            var toMove = qty;
            var location = TempLocation;
            // ToArray snapshots the sheet list before any stock is moved.
            foreach (var stock in LoadSheet.Sheets.ToArray().TakeWhile(stock => toMove > 0))
            {
                var moved = toMove > stock.Quantity ? stock.Quantity : toMove;
                if (toMove > stock.Quantity)
                {
                    result.Append(Location.Move(stock.Location, location, stock.Lot, stock.Quantity));
                    toMove -= stock.Quantity;
                }
                else
                {
                    result.Append(Location.Move(stock.Location, location, stock.Lot, toMove));
                    toMove = 0;
                }
                // Sheets are queued under the stock's ware only while the accumulated result is
                // still successful.
                if (result.Succeed)
                {
                    AddToQueue(category, moved, stock.Ware);
                }
            }
            // Leftover quantity means the load location held too few sheets; the moves already
            // made stay in the result.
            if (toMove > 0)
            {
                result.AddError("Brak wystarczającej ilości szkła w lokalizacji " + LoadSheet.Location.Shortcut);
            }
            return result;
        }

        /// <summary>
        /// The queue is persisted as "Category;Qty;LotShortcut" entries joined by '|'. Each read
        /// parses a new list, and an empty or blank value gives an empty list.
        /// </summary>
        public static List<SheetQueueItem> QueueSheets
        {
            get
            {
                var queue = UserData.GetValue(SessionKey, QueueKey, string.Empty);
                if (string.IsNullOrWhiteSpace(queue))
                {
                    return new List<SheetQueueItem>();
                }
                // A leading separator is trimmed first so the first entry does not parse as empty.
                return queue.TrimStart('|').Split('|').Select(sh =>
                {
                    var split = sh.Split(';');
                    var category = (ProductCategory)Enum.Parse(typeof(ProductCategory), split[0]);
                    var qty = Convert.ToInt32(split[1]);
                    // The lot shortcut is resolved through GetOrCreate.
                    var lot = split[2].GetOrCreate();
                    return new SheetQueueItem(category, qty, lot);
                }).ToList();
            }
            set
            {
                var queue = string.Join("|", value.Select(qs => string.Format("{0};{1};{2}", qs.Category, qs.Qty, qs.Lot.Shortcut)));
                UserData.SetValue(SessionKey, QueueKey, queue);
            }
        }

        /// <summary>
        /// Sheets queued in the given categories are summed per lot and moved out of the temporary
        /// location. Issue-out documents are then built from GetIssues, and on success Data
        /// receives the sum of the documents' net values.
        /// </summary>
        Result CreateOutputDocument(WorkOrderLabor labor, IEnumerable<ProductCategory> categories, bool createLink, PaintLine currentLine)
        {
            var result = new Result();
            var sheetInQueue = QueueSheets.Where(qs => categories.Contains(qs.Category)).ToArray();
            var paintLotQtys = sheetInQueue.GroupBy(fl => fl.Lot).Select(gfl => new LotQty(gfl.Key, Convert.ToDecimal(gfl.Sum(fl => fl.Qty)))).ToArray();
            MoveFromTemp(paintLotQtys, result);
            // GetIssues is lazy, so its issues are created and saved only while this call
            // enumerates them; ToArray forces the whole sequence.
            var storeDocs = BaseLaborData.CreateIssueOutDocument(GetIssues(labor,currentLine, sheetInQueue), Settings.PrirorenIssueDocumentDef, Settings.PrirorenIssueRelationDocumentDef, result, createLink)
                .ToArray();
            if (result.Succeed)
            {
                result.Data = storeDocs.Sum(d => d.StoreDocument.NetValue);
            }
            return result;
        }

        /// <summary>
        /// Yields one material issue per category. Not yet issued cutting scraps are added as Scrap
        /// entries whatever categories the caller asked for.
        /// </summary>
        IEnumerable<Tuple<WorkOrder, WorkOrderIssue, Store>> GetIssues(WorkOrderLabor labor, PaintLine currentLine, SheetQueueItem[] sheetInQueue)
        {
            var newInScrap = Campaign.NotIssuedScraps.Where(nis => nis.Type == PaintScrapType.Cutting).ToArray();
            var lotsByCategory = sheetInQueue.Concat(newInScrap.Select(nis => new SheetQueueItem(ProductCategory.Scrap, nis.Quantity, nis.Lot))).GroupBy(fl => fl.Category).ToArray();
            foreach (var group in lotsByCategory)
            {
                var paintLotQtys = group.GroupBy(s => s.Lot).Select(gfl => new LotQty(gfl.Key, Convert.ToDecimal(gfl.Sum(fl =>
                {
                    var rate = fl.Lot.GetMaterialRate();
                    // Sheet count is converted to material quantity by the lot's product to
                    // material rate, e.g. 4 sheets with numerator 3 and denominator 2 give 6.
                    return (decimal)fl.Qty * rate.numerator / rate.denominator;
                })))).ToArray();
                var issue = WorkOrder.CreateIssue(Campaign.Material, Convert.ToDecimal(paintLotQtys.Sum(pl => pl.Quantity)), decimal.Zero,
                    labor);
                // The category feature is stored as the enum value plus one.
                issue.Features[PaintBase<PaintLine>.CategoryFeatDef].Value = group.Key + 1;
                AssignLot(issue, paintLotQtys);
                Campaign.SetIssueNo(issue, currentLine);
                issue.Save();
                yield return new Tuple<WorkOrder, WorkOrderIssue, Store>(issue.WorkOrder, issue, Settings.PrirorenIssueStore);
            }
        }

        /// <summary>
        /// A null target on Location.Move is used for sheets leaving the temporary location; each
        /// lot's quantities are summed first.
        /// </summary>
        void MoveFromTemp(LotQty[] paintLotQtys, Result result)
        {
            foreach (var lotGroup in paintLotQtys.GroupBy(pq => pq.Lot))
            {
                result.Append(Location.Move(TempLocation, null, lotGroup.Key, lotGroup.Sum(pq => (double)pq.Quantity)));
            }
        }

        /// <summary>
        /// The label report gets the issue repeated copies times, so zero copies passes an empty
        /// list; a null printer falls back to the device's first printer.
        /// </summary>
        internal static Result PrintLabel(WorkOrderIssue issue, string printer = null, short copies = 1)
        {
            var list = new List<object>();
            for (var i = 0; i < copies; i++)
                list.Add(issue);
            return ReportHelper.QuickPrint(list, "EtykietaPriroren", printer ?? DeviceConfig.Current.Printer1);
        }

        /// <summary>
        /// Zmienia flagę określającą czy linia jest zakończona
        /// </summary>
        public Result ChangeIsDone(Employee employee, bool createSession = true)
        {
            // The line is captured before any transaction so both paths close the same line.
            var paintLine = Campaign.CurrentLine;
            var result = new Result();
            
            result.Append(
                createSession ?
                HmSystemExtensions.InvokeInTransaction(() => ChangeIsDoneInternal(employee, paintLine)) :
                ChangeIsDoneInternal(employee, paintLine));

            return result;
        }

        /// <summary>
        /// Second-grade sheets are booked as a labor with the counted quantity on the scrap side.
        /// On internal lines they are then issued from the queue into the second-grade store at the
        /// output documents' cost.
        /// </summary>
        Result ChangeIsDoneInternal(Employee employee, PaintLine paintLine)
        {
            var result = new Result();

            if (SecondQty > 0)
            {
                var ipLabor = CreateLabor(employee, paintLine, 0, SecondQty, result, "PRIROREN - GAT II");
                if (result.Succeed && paintLine.IsInternal)
                {
                    var wol = ipLabor.WorkOrderLine;
                    var issueBl = wol.BOM.ItemLines.FirstOrDefault(it => it.Output);
                    if (issueBl == null)
                    {
                        result.AddError("Brak składnika wyjściowego w strukturze '" + wol.BOM.Shortcut + "' zlecenia '" + wol.WorkOrder.Shortcut + "'");
                    }

                    if (result.Succeed)
                    {
                        // This holds the output article's barcode, which becomes the issue code; a
                        // blank barcode stops the issue.
                        var issue = issueBl.Item.Article.Barcode;
                        if (string.IsNullOrWhiteSpace(issue))
                        {
                            result.AddError("Niewypełniony kod kreskowy dla " + issueBl.Item.Article.Shortcut);
                        }

                        if (result.Succeed)
                        {
                            var outputDocResult = CreateOutputDocument(ipLabor, new[] { ProductCategory.Second }, false, paintLine);
                            result.Append(outputDocResult);
                            if (result.Succeed)
                            {
                                var requirementCost = Convert.ToDecimal(outputDocResult.Data);
                                var cutIssue = Campaign.AddInputIssue(issueBl, ipLabor, issue, Settings.Instance.LocationOperationUm,
                                    1, paintLine, result, true, true);
                                cutIssue.Store = Settings.PrirorenInputSecondStore;
                                cutIssue.Cost = requirementCost;
                                cutIssue.Save();
                            }

                        }
                    }
                }
            }

            // Read before the line is removed or marked done, because that changes which line is
            // the first unfinished one.
            var isCurrentFirstLine = IsCurrentFirstLine;

            if (paintLine.IsInternal)
            {
                // Internal lines drop every queued entry, second grade included, once the line
                // closes.
                ClearQueue(true);
            }

            if (CanRemove(paintLine))
            {
                Campaign.RemoveLine(paintLine.Id);
            }
            else
            {
                // Internal lines pass this step's scrap plus the scrap already stored on the line;
                // other lines pass zero.
                var scrap = paintLine.IsInternal
                    ? ScrapQty + Campaign.Lines.Get(paintLine.Id).ScrapQty
                    : 0;
                Campaign.ChangeIsDone(paintLine.Id, scrap, SecondQty);
            }
            
            // Counters are reset only when the first unfinished line was closed, since only that
            // line uses them.
            if (isCurrentFirstLine)
            {
                ScrapQty = SecondQty = OkQty = ToPaintQty = 0;
            }

            return result;
        }

        public void SetCurrentLine(int lineId)
        {
            // Leaves the current line null when no campaign line has the id.
            CurrentPaintLine = Campaign.Lines.FirstOrDefault(l => l.Id == lineId);
        }

        /// <summary>
        /// Checks that a work order line is loaded and that the temporary issue location resolves,
        /// collecting one error for each missing item.
        /// </summary>
        public Result PreValidate()
        {
            var result = new Result();

            var wol = WorkOrderLine;
            if (wol == null || wol.IsNew)
            {
                result.AddError("Brak wczytanej pozycji zlecenia");
            }

            if (Location.Get(Settings.Instance.PrirorenTempIssueLocation) == null)
            {
                result.AddError("Brak wskazanej tymczasowej lokalizacji tafli do rozchodu (Settings.PrirorenTempIssueLocation)");
            }

            return result;
        }

        /// <summary>
        /// Spreads the issue quantity over lots in order, taking from each the smaller of its
        /// quantity and what remains, and reduces the LotQty quantities in place. For example, an
        /// issue of 10 over lots of 6 and 8 takes 6 and 4, leaving 4 on the second lot.
        /// </summary>
        static void AssignLot(WorkOrderIssue issue, IEnumerable<LotQty> lotQtys)
        {
            var issueQty = issue.IssueQty;
            foreach (var lq in lotQtys.Where(lq => lq.Quantity > decimal.Zero))
            {
                if (issueQty == decimal.Zero)
                {
                    return;
                }
                var lot = lq.Lot;
                var lotQty = lq.Quantity;

                var min = issueQty < lotQty ? issueQty : lotQty;
                issue.LotIssues.Add(new LotIssue { LotGroup = (LotGroup)lot, Quantity = min });
                lq.Quantity -= min;
                issueQty -= min;
            }
        }
    }
}
