/*
 * Closes a shift of a paint campaign as a two-step wizard: first the operator enters a paint
 * quantity, then confirms. Save runs CreateDocuments through InvokeInTransaction. CreateDocuments
 * may first close the open paint line. It then spreads the paint, activator and thinner of the
 * not-issued fills over the finished lines as issue-out documents, and costs the output issues
 * through an input document. Finally it stamps everything with the new shift number and re-adds
 * unused paint as fills for the next shift. GetPaintLotQtys produces lot quantities that the issue
 * builders decrease in place, and the leftovers from that are what get carried forward. When
 * EndCampain is set, the entered quantity is poured out as a scrap document instead, and its value
 * is deducted from the largest line's costs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Hydra.Core;
using Hydra.Enova;
using Lorvirix.Priroren;
using Lorvirix.Manufacture.Business;
using Worm;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Location;
using Worm.Features;
using Worm.Ui.Core.Reports;
using Employee = Lorvirix.Manufacture.Business.Employee;

namespace Logistyka.Web.Models.Campaign
{
    public class Issue : CampaignStepBase
    {
        /// <summary>
        /// Feature name under which each created issue stores the Id of its paint line.
        /// CreateInputDocument reads it back from the issue-out lines to tell which material value
        /// belongs to which line.
        /// </summary>
        public const string PaintLineIdFeature = "un_PaintLineId";
        /// <summary>
        /// Step numbers compared against CurrentStep. MoveNext advances from 1 to 2 and stops
        /// there.
        /// </summary>
        public const int PaintScrapQtyStepNo = 1;
        public const int LastStepNo = 2;

        #region Constructor(s)
        public Issue() { }
        public Issue(int currentStep, double paintScrapQty)
            : base(currentStep)
        {
            PaintScrapQty = paintScrapQty;
        }
        #endregion //Constructor(s)

        #region Properties
        public double PaintScrapQty { get; set; }
        public static string CookiePrefix
        {
            get { return "Coloriomo.Current"; }
        }
        /// <summary>
        /// Kept in user data under the campaign session key rather than in a field, so the flag
        /// lasts beyond this object. It decides whether the entered quantity is leftover paint
        /// (kept for the next shift) or poured-out paint (scrapped and the campaign finished).
        /// </summary>
        public bool EndCampain
        {
            get
            {
                return UserData.GetValue(CampaignBase.SessionKey, CookiePrefix + ".EndCampain", false);
            }
            set
            {
                UserData.SetValue(CampaignBase.SessionKey, CookiePrefix + ".EndCampain", value);
            }
        }


        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case PaintScrapQtyStepNo:
                        return "Wprowadź ilość " + (EndCampain ? "zlanej farby" : "pozostałej farby");
                    case LastStepNo:
                        return "Zatwierdź";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// The text of the result from Valid, re-evaluated on every read.
        /// </summary>
        public virtual string StepError
        { get { return Valid().ToString(); } }

        /// <summary>
        /// Renders as count and total quantity of the not-issued fills, e.g. three fills totalling
        /// 12.5 give "3 (12.5 kg)".
        /// </summary>
        public string Fills
        {
            get
            {
                var notIssuedFills = Campaign.NotIssuedFills.ToList();
                return string.Format("{0} ({1} kg)", notIssuedFills.Count, notIssuedFills.Sum(f => f.TotalQty));
            }
        }

        public string Lines
        {
            get
            {
                var notIssuedLines = Campaign.NotIssuedLines.ToList();
                return string.Format("{0} ({1} szt)", notIssuedLines.Count, notIssuedLines.Sum(f => f.TotalQty));
            }
        }

        /// <summary>
        /// Reads the lock flag stored under the current campaign's machine shortcut. With no
        /// campaign or machine the key becomes null. Lock and Unlock below write the same key.
        /// </summary>
        public static bool IsLock
        {
            get { return UserData.GetValue<bool>(GetCampaign()?.Machine?.Shortcut, "Lock", false); }
        }
        #endregion //Properties

        #region Methods

        /// <summary>
        /// Only the quantity step is checked. The quantity must be above double.Epsilon, which
        /// rejects zero and negatives, and must not exceed the total quantity of the not-issued
        /// fills. Both errors can be reported together.
        /// </summary>
        public Result Valid()
        {
            var result = new Result();
            if (CurrentStep == PaintScrapQtyStepNo)
            {
                if (PaintScrapQty < double.Epsilon)
                {
                    result.AddError("Ilość musi być większa od 0");
                }
                if (PaintScrapQty > Campaign.NotIssuedFills.Sum(f => f.TotalQty))
                {
                    result.AddError("Ilość przekracza ilość dolewek");
                }
            }
            return result;
        }

        /// <summary>
        /// Stores the validation outcome in IsValid and advances only when it passed, never going
        /// past LastStepNo.
        /// </summary>
        public virtual void MoveNext()
        {
            IsValid = Valid().Succeed;
            if (CurrentStep != LastStepNo && IsValid)
            {
                CurrentStep++;
            }
        }

        public Result Save(Employee employee)
        {
            var result = new Result();
            // The shift number is one more than the highest Issue among the campaign's fills. If
            // no fill carries a number, or there are no fills, Max yields null and the number is
            // 1. For example, a highest value of 2 gives shift 3.
            var camp = Campaign;
            //Numer zmiany
            var currnetIssueNo = camp.Fills.Max(f => f.Issue) + 1 ?? 1;
            var currentPaintLine = CurrentPaintLine;
            var unloadData = new LineUnload();
            // All document creation runs through InvokeInTransaction. A failure returns at once,
            // before the line is duplicated or anything is printed.
            result.Append(new Func<Result>(() => CreateDocuments(camp, employee, unloadData, currentPaintLine, currnetIssueNo)).InvokeInTransaction(true));
            if (result.Fail)
            {
                return result;
            }
            if (result.Succeed && !EndCampain)
            {
                currentPaintLine.Reload();
                // If only part of the open line was painted, a copy with the remaining quantity is
                // added so the rest carries on into the next shift. An internal copy keeps the full
                // quantity: its ToDoQty subtracts the earlier runs' OK.
                if (!currentPaintLine.IsNew && unloadData.ToPaintQty > 0 && unloadData.ToPaintQty != currentPaintLine.Quantity)
                {
                    camp.Reload(true);
                    camp.DuplicateLine(currentPaintLine, currentPaintLine.IsInternal ? currentPaintLine.Quantity : unloadData.ToPaintQty);
                }
            }

            // The shift report is printed only when the second printer is configured and
            // everything succeeded, passing the shift number as prShift.
            var printer = DeviceConfig.Current.Printer2;
            if (result.Succeed && !string.IsNullOrEmpty(printer))
            {
                result.Append(ReportHelper.QuickPrint(PaintCampaign.Get(camp.Id), "RaportZmiana", printer, new[] { new[] { "prShift", currnetIssueNo.ToString() } }));
            }
            return result;
        }

        /// <summary>
        /// The order matters here. The open line is closed first so that its unload is included in
        /// the finished lines. Lot quantities are taken before the issue-out documents consume
        /// them. Fills are marked issued before the leftover paint is added back as new fills for
        /// this shift number.
        /// </summary>
        private Result CreateDocuments(PaintCampaign camp, Employee employee, LineUnload unload, PaintLine currentPaintLine, int currnetIssueNo)
        {
            var result = new Result();
            // An open line is skipped when the campaign ends, when the line is new, or when
            // CanRemove allows it to be removed.
            if (!EndCampain && !currentPaintLine.IsNew && !CanRemove(currentPaintLine))
            {
                result.Append(CloseUnfinshedLine(employee, unload));
                if (result.Fail)
                {
                    return result;
                }
                //Aby zaktualizować ilości na dokumentach
                camp.Reload(true);
            }

            #region Paint

            // Only finished lines not yet issued take part. Their combined OK, scrap and
            // second-quality m2 is the base for every proportional split below. When it is zero,
            // no issue-out or input document is made.
            var paintLines = camp.NotIssuedLines.Where(pl => pl.IsDone).ToList();
            decimal totalPaintMaterialM2 = Convert.ToDecimal(paintLines.Sum(l => l.SecondM2 + l.OkM2 + l.ScrapM2));
            var paintLotQtys = GetPaintLotQtys(camp).ToArray();
            var rwDocs = new List<HMDocument>();
            if (totalPaintMaterialM2 > 0)
            {
                rwDocs = CreatePaintRwDocs(camp, paintLines, totalPaintMaterialM2, paintLotQtys, result);
            }

            #endregion //Paint

            #region Input

            var scrapCost = 0m;
            // The finished line with the largest total m2, or null when there are none. It
            // receives the relation and the cost reduction from the poured-out paint.
            PaintLine largestPos = paintLines.OrderByDescending(pl => pl.OkM2 + pl.ScrapM2 + pl.SecondM2).FirstOrDefault();
            // On campaign end, the entered quantity becomes a scrap receipt, and its net value is
            // later subtracted from the costs of the largest line.
            if (EndCampain)
            {
                scrapCost = CreatePaintInputScrap(camp, largestPos, result);
            }
            if (totalPaintMaterialM2 > 0)
            {
                result.Append(CreateInputDocument(paintLines, scrapCost, largestPos, rwDocs));
            }

            #endregion //Input

            SetIssued(camp, paintLines, currnetIssueNo);

            // When the shift ends but the campaign goes on, lot quantities still positive after
            // issuing are re-added as fills stamped with this shift number. Because PaintScrapQty
            // was held back from the issue, roughly that much paint carries over.
            if (!EndCampain)
            {
                //Dolewki
                foreach (var plq in paintLotQtys.Where(plq => plq.Quantity > 0))
                {
                    var qty = Convert.ToDouble(plq.Quantity);
                    camp.AddFill(plq.Lot, qty, 0, 0, 0, currnetIssueNo);
                }
            }
            // The shift employee is recorded and the campaign saved only if every earlier step
            // succeeded.
            if (result.Succeed)
            {
                camp.ShiftEmployee.Add(new ShiftEmplyee(currnetIssueNo, employee.EmployeeName));
                camp.Save();
            }

            return result;
        }

        /// <summary>
        /// Saves the unload only when it has OK or scrap quantity, then clears ScrapQty so it is
        /// not counted again, then calls ChangeIsDone. If pieces remain to paint, ToPaintQty is
        /// reduced to that rest. Save reads it to decide whether to duplicate the line, e.g. 100 to
        /// paint with 60 OK leaves 40.
        /// </summary>
        private static Result CloseUnfinshedLine(Employee employee, LineUnload unload)
        {
            var result = new Result();
            var toUnloadQty = unload.OkQty;
            var restOfToPaint = unload.ToPaintQty - toUnloadQty;
            if (toUnloadQty > 0 || unload.ScrapQty > 0)
            {
                result.Append(unload.Save(employee, false, false));
                if (result.Fail)
                {
                    return result;
                }
                unload.ScrapQty = 0;
            }
            result.Append(unload.ChangeIsDone(employee, false));
            if (result.Fail)
            {
                return result;
            }
            if (restOfToPaint > 0)
            {
                unload.ToPaintQty = restOfToPaint;
            }
            return result;
        }

        /// <summary>
        /// Adds material cost to each output issue of the given lines and collects them for the
        /// input document. Issues already tied to a saved store document are skipped, so their cost
        /// is not raised twice.
        /// </summary>
        private Result CreateInputDocument(List<PaintLine> paintLines, decimal paintScrapValue, PaintLine largestPos, List<HMDocument> rwDocs)
        {
            var result = new Result();

            var acceptMRPs = new List<Tuple<WorkOrder, WorkOrderIssue, Store>>();
            var categoryFeatDef = PaintLine.CategoryFeatDef;
            var lineIdFeatDef = PaintLine.PaintLineIdFeatDef;

            foreach (var paintLine in paintLines)
            {
                var issues = paintLine.Issues.Where(iss => iss.Output 
                    && (iss.HMDocument.StoreDocument == null || iss.HMDocument.StoreDocument.IsNew)
                ).ToArray();
                var valueToStick = 0M;
                if (paintScrapValue > 0)
                {
                    // Total pieces of good-quality issues belonging to the largest line. This is
                    // the base for sharing the scrap value among those issues.
                    valueToStick = issues
                        .Where(iss => Convert.ToInt32(iss.Features[lineIdFeatDef].Value ?? 0) == largestPos.Id &&
                                        (int) (iss.Features[categoryFeatDef].Value ?? 0) == 1).Sum(iss => iss.IssueQty);
                }

                var rwLines = rwDocs.SelectMany(rwd => rwd.StoreDocument.Lines).Where(rwl => (int) (rwl.NativeFeatures[PaintLineIdFeature].Value ?? 0) == paintLine.Id).ToArray();
                // Issue-out lines whose Pozycja feature is non-zero count as good-quality value,
                // and zero ones count as second-quality value, each limited to this paint line.
                var goodsValue = rwLines.Where(rwl => (int) (rwl.NativeFeatures["Pozycja"].Value ?? 0) != 0).Sum(rwl => rwl.NetValue);
                var secondValue = rwLines.Where(rwl => (int) (rwl.NativeFeatures["Pozycja"].Value ?? 0) == 0).Sum(rwl => rwl.NetValue);
                var m2 = Convert.ToDecimal(paintLine.OkM2 + paintLine.ScrapM2);
                // Value per m2. Good quality divides by OK plus scrap m2, and second quality by
                // second m2. Either price is 0 when its divisor is zero, so no division by zero
                // occurs.
                var itemGoodPrice = m2 > 0 ? goodsValue / m2 : 0;
                var itemSecondPrice = secondValue > 0 && paintLine.SecondM2 > 0 ? secondValue / Convert.ToDecimal(paintLine.SecondM2) : 0;
                foreach (var issue in issues)
                {
                    var category = (int?) issue.Features[categoryFeatDef].Value ?? 0;
                    // Category 1 uses the good price and any other category the second price. The
                    // issue's m2 comes from GetPaintM2.
                    issue.Cost += (category == 1 ? itemGoodPrice : itemSecondPrice) * GetPaintM2(issue, paintLine);
                    if (category == 1)
                    {
                        if (Convert.ToInt32(issue.Features[lineIdFeatDef].Value ?? 0) == largestPos.Id && paintScrapValue > 0)
                        {
                            // The scrap value is shared by pieces. For example, a value of 50 over
                            // 200 pieces takes 20 off an issue of 80 pieces.
                            issue.Cost -= issue.IssueQty / valueToStick * paintScrapValue;
                        }
                    }
                    if (category == 2)
                    {//Druga jakość
                        // Second-quality issues get the sales order line number set to 0 before
                        // saving.
                        issue.WorkOrderLine.SalesOrderLine.LineNr = 0;
                    }
                    issue.Save();
                    acceptMRPs.Add(new Tuple<WorkOrder, WorkOrderIssue, Store>(issue.WorkOrder, issue, issue.Store));
                }
            }
            

            // The issues are passed in order of their category feature, so good quality comes
            // before second quality.
            BaseLaborData.CreateIssueInDocument(acceptMRPs.OrderBy(iss => iss.Item2.Features[categoryFeatDef].Value).ToArray(),
                Settings.PrirorenInputDocumentDef, Settings.PrirorenInputRelationDocumentDef, result);
            return result;
        }

        /// <summary>
        /// Splits the campaign's not-issued paint, activator and thinner across the lines by m2
        /// share. Goods and second-quality issues go into two separate calls that create issue-out
        /// documents. Errors go into the shared result.
        /// </summary>
        private List<HMDocument> CreatePaintRwDocs(PaintCampaign camp, List<PaintLine> paintLines, decimal totalPaintMaterialM2, LotQty[] paintLotQtys, Result result)
        {
            var paintValue = Math.Round(camp.NotIssuedFills.Sum(fl => fl.PaintQty), 4);
            // Unless the campaign ends, the entered leftover is held back from the issue. The lots
            // keep it, and CreateDocuments re-adds it as fills.
            var paintToIssue = Convert.ToDecimal(EndCampain ? paintValue : paintValue - PaintScrapQty);
            var activatorValue = Math.Round(Convert.ToDecimal(camp.NotIssuedFills.Sum(fl => fl.ActivQty)), 4);
            var thinnerValue = Math.Round(Convert.ToDecimal(camp.NotIssuedFills.Sum(fl => fl.ThinnerQty)), 4);
            var issueStore = Settings.PrirorenIssueStore;
            var goodsMRPs = new List<Tuple<WorkOrder, WorkOrderIssue, Store>>();
            var secondMRPs = new List<Tuple<WorkOrder, WorkOrderIssue, Store>>();
            //Wydanie
            foreach (var paintLine in paintLines)
            {
                var bom = paintLine.WorkOrderLine.BOM;
                var paintLineM2 = Convert.ToDecimal(paintLine.OkM2 + paintLine.ScrapM2);
                var secondM2 = Convert.ToDecimal(paintLine.SecondM2);
                // Ratios are taken against the total of all lines. For example, with 100 m2 in
                // total and a line having 30 OK plus scrap and 10 second m2, 20 kg of paint gives
                // 6 kg goods and 2 kg second for that line. Activator and thinner are split the
                // same way, rounded to 4 places.
                var paintRatio = paintLineM2 / totalPaintMaterialM2;
                var secondRatio = secondM2 / totalPaintMaterialM2;
                var paintPos = Math.Round(paintToIssue * paintRatio, 4);
                if(paintPos > 0)
                {
                    goodsMRPs.AddRange(CreatePaintIssue(paintLine, paintPos, paintLotQtys, bom));
                }
                var paintSecondPos = Math.Round(paintToIssue * secondRatio, 4);
                if(paintSecondPos > 0)
                {
                    secondMRPs.AddRange(CreatePaintIssue(paintLine, paintSecondPos, paintLotQtys, bom));
                }
                var activatorPaint = Math.Round(activatorValue * paintRatio, 4);
                var bomLine = paintLine.Activator;
                var activItem = camp.ActivatorItem;
                if (activatorPaint > 0)
                {
                    // If the campaign's activator differs from the line's BOM activator, a new BOM
                    // line for it is added and reused for the second-quality part. Without either,
                    // nothing is issued.
                    if (activItem != null && (bomLine == null || activItem != bomLine.Item))
                    {
                        bomLine = bom.AddLine(activItem, activatorPaint);
                    }
                    if (bomLine != null)
                    {
                        var issue = CreateIssue(bomLine, activatorPaint, paintLine, result);
                        goodsMRPs.Add(new Tuple<WorkOrder, WorkOrderIssue, Store>(issue.WorkOrder, issue, issueStore));
                    }
                }
                var activatorScrap = Math.Round(activatorValue * secondRatio, 4);
                if (activatorScrap > 0)
                {
                    if (activItem != null && (bomLine == null || activItem != bomLine.Item))
                    {
                        bomLine = bom.AddLine(activItem, activatorScrap);
                    }
                    if (bomLine != null)
                    {
                        var issue = CreateIssue(bomLine, activatorScrap, paintLine, result);
                        secondMRPs.Add(new Tuple<WorkOrder, WorkOrderIssue, Store>(issue.WorkOrder, issue, issueStore));
                    }
                }
                var thinnerPaint = Math.Round(thinnerValue * paintRatio, 4);
                var thinner = paintLine.Thinner;
                var thinnerItm = camp.ThinnerItem;
                if (thinnerPaint > 0)
                {
                    if (thinnerItm != null && (thinner == null || thinnerItm != thinner.Item))
                    {
                        thinner = bom.AddLine(thinnerItm, thinnerPaint);
                    }
                    if (thinner != null)
                    {
                        var issue = CreateIssue(thinner, thinnerPaint, paintLine, result);
                        goodsMRPs.Add(new Tuple<WorkOrder, WorkOrderIssue, Store>(issue.WorkOrder, issue, issueStore));
                    }
                }
                var thinnerScrap = Math.Round(thinnerValue * secondRatio, 4);
                if (thinnerScrap > 0)
                {
                    if (thinnerItm != null && (thinner == null || thinnerItm != thinner.Item))
                    {
                        thinner = bom.AddLine(thinnerItm, thinnerScrap);
                    }
                    if (thinner != null)
                    {
                        var issue = CreateIssue(thinner, thinnerScrap, paintLine, result);
                        secondMRPs.Add(new Tuple<WorkOrder, WorkOrderIssue, Store>(issue.WorkOrder, issue, issueStore));
                    }
                }
            }
            // The boolean arguments differ only between the goods call and the second-quality
            // call.
            return BaseLaborData.CreateIssueOutDocument(goodsMRPs, Settings.PrirorenIssueDocumentDef, Settings.PrirorenIssueRelationDocumentDef, result, true, false)
                .Concat(BaseLaborData.CreateIssueOutDocument(secondMRPs, Settings.PrirorenIssueDocumentDef, Settings.PrirorenIssueRelationDocumentDef, result, false, false)).ToList();
        }

        /// <summary>
        /// Merges consecutive fills with the same paint lot into one quantity, keeping order. For
        /// example, lots A 2, A 3, B 1, A 4 yield A 5, B 1, A 4. It yields nothing when there are
        /// no not-issued fills.
        /// </summary>
        internal static IEnumerable<LotQty> GetPaintLotQtys(PaintCampaign camp)
        {
            var sum = 0M;
            var first = camp.NotIssuedFills.FirstOrDefault();
            if (first == null)
            {
                yield break;
            }
            var current = first.PaintLot;
            // The final group is emitted when the loop reaches the last fill, compared by
            // reference.
            var last = camp.NotIssuedFills.LastOrDefault();
            foreach (var fill in camp.NotIssuedFills)
            {
                var paintQty = Convert.ToDecimal(fill.PaintQty);
                if (fill.PaintLot != current)
                {
                    yield return new LotQty(current, sum);
                    sum = paintQty;
                    current = fill.PaintLot;
                }
                else
                {
                    sum += paintQty;
                }
                if (fill == last)
                {
                    yield return new LotQty(current, sum);
                }
            }
        }

        /// <summary>
        /// Creates and saves a non-paint issue for a BOM line, numbered by the campaign and tagged
        /// with the paint line Id.
        /// </summary>
        private static WorkOrderIssue CreateIssue(BOMLine bomLine, decimal activ, PaintLine paintLine, Result result)
        {
            var issue = WorkOrder.CreateIssue(bomLine, activ, 0);
            paintLine.Campaign.SetIssueNo(issue, paintLine);
            issue.NativeFeatures[PaintLineIdFeature] = paintLine.Id;
            result.Append(issue.Save());
            return issue;
        }

        /// <summary>
        /// Stamps fills, scraps and the given lines with the shift number. On campaign end it also
        /// sets the finish time to database time and saves.
        /// </summary>
        private void SetIssued(PaintCampaign camp, List<PaintLine> paintLines, int? currnetIssueNo)
        {
            foreach (var fill in camp.NotIssuedFills)
            {
                fill.SetIssued(currnetIssueNo);
            }
            foreach (var scrap in camp.NotIssuedScraps)
            {
                scrap.SetIssued(currnetIssueNo);
            }
            //Pozycje
            foreach (var paintLine in paintLines)
            {
                paintLine.SetIssued(currnetIssueNo);
            }
            if (EndCampain)
            {
                camp.FinishDate = Factory.DbNow;
                camp.Save();
            }
        }

        /// <summary>
        /// Records the poured-out paint as one output line valued at the scrap price of the last
        /// fill's paint article. It links the line to the largest line's sales order when a
        /// relation definition exists, and labels it. The resulting store document's first line Id
        /// is kept on the campaign, and its net value is returned.
        /// </summary>
        private decimal CreatePaintInputScrap(PaintCampaign camp, PaintLine largestPos, Result result)
        {
            var scrapDef = Settings.PrirorenInputPaintDocumentDef;
            
            var scrapHmDocument = Settings.PrirorenInputPaintStore.CreateHmDocument(scrapDef, true, "Zlewka Priroren");
            // The lot is ZLMO followed by day, hour, minute, second and millisecond of database
            // time.
            var lot = $"ZLMO{Factory.DbNow:ddHHmmssfff}";
            var fill = camp.Fills.LastOrDefault();
            if (fill == null)
            {
                result.AddError("Tworzeniue zlewki. Brak wprowadzonej farby!");
                return 0m;
            }
            var paint = (Article)fill.PaintLot.Article;
            var price = paint.GetPrice(PriceDef.GetOrCreate("Cena odpadowa")).NetValue;
            var paintScrap = PaintScrapQty;
            var totalNetValue = price * paintScrap;
            var hmLine = new HmDocumentLine
            {
                Article = paint,
                Quantity = paintScrap,
                DocumentKind = HMDocumentKind.Output,
                Lot = lot,
                Description = $"{(camp.ActivatorItem ?? new Item()).ArticleId}|{(camp.ThinnerItem ?? new Item()).ArticleId}",
                Price = price,
                NetValue = totalNetValue
            };
            scrapHmDocument.Lines.Add(hmLine);
            var scrapStoreDoc = HMDocument.CreateStoreDocument(scrapHmDocument);
            // A missing relation definition adds an error but the document is still saved, only
            // without the relation.
            if (largestPos != null)
            {
                var salesOrder = largestPos.WorkOrderLine.SalesOrderLine.MainDocument;
                var rstDef = ChildRelationDef.GetRelation(scrapDef.Id, salesOrder.DocumentDefId);
                if (rstDef == null)
                {
                    result.AddError($"Nie znaleziono relacji {salesOrder.DocumentDef.Shortcut}-{scrapDef.Shortcut}");
                }
                else
                {
                    var documentRelation = DocumentRelation.Create(rstDef, salesOrder, scrapStoreDoc);
                    scrapStoreDoc.ChildRelations.Add(documentRelation);
                }
            }
            foreach (var line in scrapStoreDoc.Lines)
            {
                if (largestPos != null)
                {
                    // Tags the scrap lines with the largest line's sales order ordinal, which is
                    // how other lines can tell them apart from zero-tagged second-quality value.
                    line.NativeFeatures["Pozycja"].Value = largestPos.WorkOrderLine.SalesOrderLine.OrdinalNo;
                }
            }

            var saveResult = HMDocument.SaveStoreDocument(scrapHmDocument, scrapStoreDoc);
            result.Append(saveResult);
            if (result.Succeed && !string.IsNullOrWhiteSpace(DeviceConfig.Current.Printer1))
            {
                result.Append(ReportHelper.QuickPrint(hmLine, "EtykietaZlewka", DeviceConfig.Current.Printer1));
            }
            var hmScrap = (StoreDocument) saveResult.Data;
            camp.PaintUsableScrapId = (hmScrap.Lines.FirstOrDefault() ?? new StoreDocumentLine()).Id;
            camp.Save();
            return hmScrap.NetValue;
        }

        /// <summary>
        /// Converts an issue's pieces to m2 via the paint line. The category feature is 1-based, so
        /// subtracting 1 maps it to ProductCategory. Any value outside the two handled cases gives
        /// 0.
        /// </summary>
        private decimal GetPaintM2(WorkOrderIssue issue, PaintLine paintLine)
        {
            var cat = (ProductCategory) (Convert.ToUInt32(issue.Features[PaintCampaign.CategoryFeatDef].Value ?? 0) - 1);
            decimal issueQty = 0;
            switch (cat)
            {
                case ProductCategory.God:
                    // Good-quality pieces also include the internal scraps recorded against the
                    // same issue, so painted-then-scrapped pieces carry paint cost.
                    issueQty = issue.IssueQty +
                            Campaign.Scraps.Where(s => s.IssueId == issue.Id && s.Type == PaintScrapType.Internal).Sum(sc => sc.Quantity);
                    break;
                case ProductCategory.Second:
                    issueQty = issue.IssueQty;
                    break;
            }
            return Convert.ToDecimal(paintLine.CalcQuantity(Convert.ToInt32(issueQty), "szt", "m2"));
        }

        /// <summary>
        /// Draws paintQty from the shared lot quantities, oldest first, and reduces each lot in
        /// place. Later lines therefore only see what earlier lines left. AddRange enumerates it at
        /// once, so the reductions happen immediately. Lots are grouped by item, with one BOM line
        /// per item, added if missing.
        /// </summary>
        IEnumerable<Tuple<WorkOrder, WorkOrderIssue, Store>> CreatePaintIssue(PaintLine paintLine, decimal paintQty, LotQty[] paintLotQtys, WorkOrderBOM workOrderBom)
        {
            var toIssueQty = paintQty;

            //Magazyn pierwszej lub drugiej farby
            var paintStore = paintLotQtys.FirstOrDefault(lq => lq.Quantity > 0).Lot.Store;

            //Naczynie farby
            foreach (var lotQtyGr in paintLotQtys.Where(lq => lq.Quantity > 0).GroupBy(pq => pq.Item))
            {
                if (toIssueQty == 0)
                {
                    break;
                }
                // A BOM line for the paint item is looked up by item Id and added with the group's
                // total quantity when absent.
                var paint = workOrderBom.Lines.FirstOrDefault(bl => bl.ItemId == lotQtyGr.Key.Id);
                if (paint == null)
                {
                    paint = workOrderBom.AddLine(lotQtyGr.Key, lotQtyGr.Sum(pq => pq.Quantity));
                }
                var paintIssue = WorkOrder.CreateIssue(paint, 0, 0);
                foreach (var lotQty in lotQtyGr)
                {
                    if (toIssueQty == 0)
                    {
                        break;
                    }
                    var paintLot = lotQty.Lot;
                    var locStock = lotQty.Quantity;
                    // Takes the smaller of what remains and what the lot holds. For example, 6
                    // needed from lots of 4 and 5 takes 4 then 2, leaving 3 in the second lot.
                    var toIssueLocStock = toIssueQty < locStock ? toIssueQty : locStock;
                    // An issue covers a single store. When a lot sits in another store, the
                    // current issue is emitted and a new one is started for that store.
                    if (paintLot.Store.Id != paintStore.Id)
                    {
                        yield return CreatePaintIssue(paintLine, paintIssue, paintStore);
                        paintIssue = WorkOrder.CreateIssue(paint, Convert.ToDecimal(paintQty), 0);
                        paintIssue.LotIssues.Add(new LotIssue { LotGroup = (LotGroup)paintLot, Quantity = toIssueLocStock });
                        paintStore = paintLot.Store;
                    }
                    else
                    {
                        paintIssue.LotIssues.Add(new LotIssue { LotGroup = (LotGroup)paintLot, Quantity = toIssueLocStock });
                    }
                    lotQty.Quantity -= toIssueLocStock;
                    toIssueQty -= toIssueLocStock;
                }

                yield return CreatePaintIssue(paintLine, paintIssue, paintStore);
            }
        }

        /// <summary>
        /// Sets IssueQty to the sum of the lot issues, overriding any quantity given when the issue
        /// was created. It then tags and numbers the issue, saves it, and pairs it with the store
        /// used for the document.
        /// </summary>
        private static Tuple<WorkOrder, WorkOrderIssue, Store> CreatePaintIssue(PaintLine paintLine, WorkOrderIssue paintIssue, IStore paintStore)
        {
            paintIssue.IssueQty = paintIssue.LotIssues.Sum(ti => ti.Quantity);
            paintIssue.NativeFeatures[PaintLineIdFeature] = paintLine.Id;
            paintLine.Campaign.SetIssueNo(paintIssue, paintLine);
            paintIssue.Save();
            return new Tuple<WorkOrder, WorkOrderIssue, Store>(paintIssue.WorkOrder, paintIssue, (Store)paintStore);
        }

        /// <summary>
        /// Sets the per-machine lock flag read by IsLock, and Unlock clears it. Both need a
        /// campaign with a machine.
        /// </summary>
        public void Lock()
        {
            UserData.SetValue(Campaign.Machine.Shortcut, "Lock", true);
        }

        public void Unlock()
        {
            UserData.SetValue(Campaign.Machine.Shortcut, "Lock", false);
        }
        #endregion //Methods
    }
}
