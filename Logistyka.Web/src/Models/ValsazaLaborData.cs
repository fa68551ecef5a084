/*
 * Runs a multi-step wizard that records glass-cutting labor against a cutting program. The user
 * picks a program, enters cut and scrapped quantities per line, can edit a single line, records
 * usable offcuts, and then confirms. MoveNext and MovePrev move the step number, guarded by Valid.
 * The program shortcut is kept in a cookie so the ProgramData can be reloaded on each request.
 * Save writes work order labor per line and, depending on settings, splits material issues by area
 * across lines and lots, builds MM, WZ or issue and input store documents, moves used stock out of
 * its locations, and books usable offcuts into their own store document with labels.
 */
using Hydra.Enova;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Worm.Features;
using Article = Hydra.Enova.Article;
using LotGroup = Hydra.Enova.LotGroup;
using Store = Hydra.Enova.Store;
using StoreDocument = Hydra.Enova.StoreDocument;
using StoreDocumentLine = Hydra.Enova.StoreDocumentLine;
using UnitOfMeasure = Hydra.Enova.UnitOfMeasure;
using Employee = Lorvirix.Manufacture.Business.Employee;
using Hydra.Core;
using DocumentState = Lorvirix.Manufacture.Business.DocumentState;
using Logistyka.Web.Extensions;

namespace Logistyka.Web.Models
{
    /// <summary>
    /// Holds the wizard state; the step numbers are the constants below, and both step methods and
    /// Valid branch on CurrentStep.
    /// </summary>
    public class ValsazaLaborData : StepData
    {
        /// <summary>
        /// Price definition name read for offcut valuation, both when validating the offcut step
        /// and when pricing the offcut input document.
        /// </summary>
        private const string ScrapPriceDefName = "Cena Odpadowa";
        /// <summary>
        /// Native feature on the sheet material's article that must point to the offcut article
        /// when lot mode is on.
        /// </summary>
        public const string ScrapArticleFeatName = "KartotekaOdpad";

        /// <summary>
        /// Steps 1 to 5 are consecutive because MoveNext and MovePrev step with ++ and --;
        /// SheetQtyStepNo lies outside that run and always returns to PiecesStepNo.
        /// </summary>
        public const int ProgramStepNo = 1;
        public const int PiecesStepNo = 2;
        public const int PiecesEditStepNo = 3;
        public const int UsableScrapStepNo = 4;
        public const int LastStepNo = 5;
        public const int SheetQtyStepNo = 6;

        public ValsazaLaborData() { }

        public ValsazaLaborData(int currentstep) : base(currentstep) { }

        /// <summary>
        /// Seeds the employee set from the given ids; duplicate ids collapse because the set is a
        /// HashSet.
        /// </summary>
        public ValsazaLaborData( IEnumerable<int> ids )
        {
            foreach (var id in ids)
                EmployeeIds.Add(id);
        }
        public ISet<int> EmployeeIds { get; set; } = new HashSet<int>();

        public int CurrentEmployee { get; set; }

        /// <summary>
        /// Ids that resolve to no employee record are dropped rather than yielding null entries.
        /// </summary>
        public IEnumerable<Employee> Employees => EmployeeIds.Select(DbObject<Employee>.Get).Where(em => em != null);

        #region properties

        /// <summary>
        /// Static cache shared by all instances, filled on first read by the configured process
        /// shortcut; once found it is not reloaded when the setting changes, while a null lookup is
        /// retried on the next read.
        /// </summary>
        private static Lorvirix.Manufacture.Business.Process cuttingProcess;
        private static Lorvirix.Manufacture.Business.Process CuttingProcess
        {
            get
            {
                if (cuttingProcess == null)
                {
                    var processShortcut = Settings.Instance.ValsazaProcessShortcut;
                    cuttingProcess = DbObject<Lorvirix.Manufacture.Business.Process>.Get(pr => pr.Shortcut == processShortcut);
                }
                return cuttingProcess;
            }
        }

        private string _programShortcut;
        /// <summary>
        /// The backing field wins when it is non-empty, otherwise the value comes from the cookie;
        /// the setter writes both, so the code survives across requests.
        /// </summary>
        public string ProgramShortcut
        {
            get
            {
                if (!string.IsNullOrEmpty(_programShortcut))
                    return _programShortcut;

                return CookieHelper.GetValue<string>(CookiePrefix + ".ProgramShortcut");
            }
            set
            {
                _programShortcut = value;
                CookieHelper.SetValue(CookiePrefix + ".ProgramShortcut", _programShortcut);
            }
        }

        private ProgramData _program;
        /// <summary>
        /// Cached per instance on first access; when no program matches the shortcut, an empty
        /// ProgramData is used, so callers never see null. ClearProgramCode resets the cache.
        /// </summary>
        public ProgramData Program => _program ?? (_program = ProgramData.Get(ProgramShortcut) ?? new ProgramData());

        /// <summary>
        /// Sheet quantity and family live on the ProgramData, so they are lost if the cached
        /// program is reset.
        /// </summary>
        public int UsedSheetQty
        {
            get => Program.UsedSheetQty;
            set => Program.UsedSheetQty = value;
        }

        public string UsedSheetFam
        {
            get => Program.UsedSheetFam;
            set => Program.UsedSheetFam = value;
        }

        public static string SessionKey => DeviceConfig.Current.DefaultMachine.Shortcut;

        private decimal? _sheetArea;
        /// <summary>
        /// Read once and cached; later changes to the program's sheet area are not picked up by
        /// this instance.
        /// </summary>
        public decimal SheetArea => _sheetArea ?? (_sheetArea = Program.SheetArea).Value;

        private decimal? _pieceArea;
        /// <summary>
        /// Sums the area of every program line, including lines with no quantity entered, and
        /// SaveLabor uses it as the divisor when sharing sheet area among lines.
        /// </summary>
        public decimal PieceArea => _pieceArea ??
            (_pieceArea = Program.Lines.Sum(l => l.Area)).Value;
        public int? CurrentLineId { get; set; }

        public bool? IsLineEdit { get; set; }
        public int? LaborQty { get; set; }
        public int? ScrapQty { get; set; }

        /// <summary>
        /// Returns an empty sequence when the configured dictionary does not exist.
        /// </summary>
        public static IEnumerable<string> Fams => Dictionary.Get(Settings.Instance.ValsazaFamDictionaryShortcut)?.Items.Select(it => it.ValueText) ?? Enumerable.Empty<string>();

        /// <summary>
        /// Falls back to a blank CuttingLineData when CurrentLineId matches no line, so callers get
        /// an object instead of null.
        /// </summary>
        public CuttingLineData CurrentLine => Program.Lines.FirstOrDefault(l => l.Id == CurrentLineId) ?? new CuttingLineData();

        /// <summary>
        /// Calls UsableScrapData.Load on every read, so members that touch it several times load it
        /// several times.
        /// </summary>
        public List<UsableScrapData> UsableScraps => UsableScrapData.Load();

        /// <summary>
        /// Shows entry count, total pieces and area to four decimals, e.g. entries of 3 and 1
        /// pieces give "2: 4szt (...)"; with no entries it shows the fixed placeholder text.
        /// </summary>
        public string UsableScrapsDims => UsableScraps.Any()
            ? $"{UsableScraps.Count}: {UsableScraps.Sum(us => us.Quantity)}szt ({UsableScrapArea:N4}m2)"
            : "Brak";

        /// <summary>
        /// Quantity times area summed over entries, e.g. 2 × 0.5 plus 1 × 0.25 gives 1.25; the
        /// result is cast to decimal.
        /// </summary>
        private decimal UsableScrapArea
            => (decimal)UsableScraps.Sum(us => us.Quantity * us.Area);

        public static string CookiePrefix => "ValsazaLabor.Current";

        /// <summary>
        /// Prompt text for each step; SheetQtyStepNo and any other number fall through to the base
        /// text.
        /// </summary>
        public override string StepInfo
            => CurrentStep switch
            {
                ProgramStepNo => "Wybierz/zeskanuj optymalizację",
                PiecesStepNo => "Wybierz produkt",
                PiecesEditStepNo => "Wprowadź ilości wycięte",
                UsableScrapStepNo => "Wprowadź odpad użytkowy",
                LastStepNo => "Zatwierdź",
                _ => base.StepInfo
            };

        /// <summary>
        /// Re-runs validation for the current step and shows the Result's text.
        /// </summary>
        public override string StepError => Valid().ToString();

        public Hydra.Enova.Article Material => Program.CurrentMaterial;

        /// <summary>
        /// A non-empty configured operation unit overrides the material's own unit.
        /// </summary>
        public string Um => string.IsNullOrEmpty(Settings.Instance.LocationOperationUm) ? Material.Um : Settings.Instance.LocationOperationUm;

        /// <summary>
        /// In lot mode the offcut article is taken from the material's feature, otherwise it is the
        /// article whose code equals the chosen glass family. A blank Article replaces null, so
        /// Valid relies on IsNew to detect a missing one.
        /// </summary>
        public Hydra.Enova.Article ScrapMaterial
        {
            get
            {
                var result = Settings.Instance.ValsazaUseLot
                    ? Material.NativeFeatures[ScrapArticleFeatName].Value as Hydra.Enova.Article
                    : Hydra.Enova.Article.Get(UsedSheetFam);
                return result ?? new Hydra.Enova.Article();
            }
        }

        #endregion

        #region override

        public override void MoveNext()
        {
            // IsValid is stored before the switch because SetLaborQty reads it when deciding
            // whether to go back.
            IsValid = Valid().Succeed;
            switch (CurrentStep)
            {
                // Trace: from step 2 when valid, it goes to 3, then to 4 if the program has a
                // cutting order, and the common increment below adds one more. The result is 2→4
                // without a cutting order and 2→5 with one, so the edit step is skipped.
                case PiecesStepNo:
                    if (IsValid)
                    {
                        CurrentStep++;
                        if (Program.HasCuttingOrder)
                            CurrentStep++;
                    }
                    break;
                // The edit step never advances forward; SetLaborQty stores the quantities and may
                // send the user back to the pieces list.
                case PiecesEditStepNo:
                    SetLaborQty();
                    return;
                // The sheet side step returns to the pieces list whether or not it validated.
                case SheetQtyStepNo:
                    CurrentStep = PiecesStepNo;
                    return;
            }
            // Steps 1 and 4 advance by one when valid; the last step stays where it is.
            if (CurrentStep != LastStepNo && IsValid)
                CurrentStep++;
        }

        /// <summary>
        /// Copies the entered quantities onto the current program line, treating null as 0. It
        /// returns to the pieces list only when validation passed and there are no info messages;
        /// otherwise the user stays on the edit step.
        /// </summary>
        internal void SetLaborQty()
        {
            var line = CurrentLine;
            // Skips the blank placeholder line that CurrentLine returns when no line is selected.
            if (line != null && line.Id != DbObject.ZeroId)
            {
                line.LaborQty = LaborQty ?? 0;
                line.ScrapQty = ScrapQty ?? 0;
            }
            if (IsValid && !HasInfo)
                CurrentStep = PiecesStepNo;
        }

        /// <summary>
        /// Checks only the rules of the current step; steps 5 and 6 have no checks and always
        /// succeed.
        /// </summary>
        public Result Valid()
        {
            var result = new Result();
            switch (CurrentStep)
            {
                case ProgramStepNo:
                    if (Program.IsNew)
                        result.AddError("Nie wybrano optymalizacji.");
                    if (DeviceConfig.Current.DefaultMachine.IsNew)
                        result.AddError("Nie wybrano maszyny w konfiguracji urządzenia.");
                    break;
                case PiecesStepNo:
                    // Fails only when labor plus scrap is zero across all lines, so one entered
                    // line is enough.
                    if (Program.Lines.Sum(l => l.LaborQty + l.ScrapQty) == 0)
                        result.AddError("Nie wprowadzono ilości formatek.");
                    if (UsedSheetQty == 0)
                        result.AddError("Nie wprowadzono tafli.");
                    // The family is required only outside lot mode, because ScrapMaterial is then
                    // looked up by family code.
                    if (!Settings.Instance.ValsazaUseLot && string.IsNullOrEmpty(UsedSheetFam))
                        result.AddError("Nie wybrano rodziny szkła.");
                    // An over-ordered line blocks this step only when the process is set to
                    // BlockDocument.
                    if (Program.Lines.Any( l => l.IsOverToDo ) && CuttingProcess.WoQtyExceed == ChoiceOption.BlockDocument)
                        result.AddError("Nie można zarejestrować więcej niż zlecono");
                    break;
                case PiecesEditStepNo:
                    var wq = CurrentLine?.ToDoQty;
                    var rq = LaborQty;
                    if (wq < rq && wq!=null && rq != null)
                        switch (CuttingProcess.WoQtyExceed)
                        {
                            case ChoiceOption.Allowed:
                                WarningMsg = "Próbujesz zarejestrować więcej niż zlecono.";
                                break;
                            case ChoiceOption.BlockDocument:
                                result.AddError("Nie można zarejestrować więcej niż zlecono.");
                                break;
                        }
                    break;
                case UsableScrapStepNo:
                    // Offcut article, price and alternative unit are checked only when some offcut
                    // area was entered.
                    if (UsableScrapArea != decimal.Zero)
                    {
                        if (ScrapMaterial == null || ScrapMaterial.IsNew)
                            result.AddError(Settings.Instance.ValsazaUseLot
                                ? $"Brak ustawionej cechy 'KartotekaOdpad' dla {Material.Shortcut}."
                                : $"Brak kartoteki odpadowej o kodzie={UsedSheetFam}.");
                        else
                        {
                            var priceDef = PriceDef.Get(ScrapPriceDefName);
                            var price = ScrapMaterial.GetPrice(priceDef);
                            // A price whose net value is within double.Epsilon of zero counts as
                            // missing.
                            if (price == null || Math.Abs(price.NetValue) < double.Epsilon)
                                result.AddError($"Brak ustawionej ceny odpadowej dla towaru {ScrapMaterial.Shortcut}.");
                            // The alternative unit is required because
                            // CreateUsableScrapInputDocument puts it on every offcut line.
                            if (ScrapMaterial.AlternativeUm.IsNew)
                                result.AddError($"Brak ustawionej jednostki alternatywnej dla towaru {ScrapMaterial.Shortcut}.");
                        }
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Undoes the step skips made by MoveNext before base.MovePrev runs: from 4 it first drops
        /// to 3, and from 5 with a cutting order it drops by two to 3.
        /// </summary>
        public override void MovePrev()
        {
            if (CurrentStep == UsableScrapStepNo)
                CurrentStep--;
            if (CurrentStep == LastStepNo && Program.HasCuttingOrder)
            {
                CurrentStep = CurrentStep - 2;
            }
            // The sheet side step goes straight back to the pieces list without calling the base
            // method.
            if (CurrentStep == SheetQtyStepNo)
            {
                CurrentStep = PiecesStepNo;
                return;
            }
            base.MovePrev();
        }

        /// <summary>
        /// Saves labor first; stock moves, the offcut document and labels follow only if that
        /// succeeded, and all outcomes are collected in one Result.
        /// </summary>
        public Result Save(IEnumerable<Employee> employees)
        {
            var result = new Result();
            // Picks the registered line with the highest LaborQty × Rate, e.g. 4 × 2.5 = 10 beats
            // 10 × 0.5 = 5. That line carries the offcut issue and the offcut document.
            var largestPos = Program.Lines.Where(l => l.LaborQty + l.ScrapQty > 0).OrderByDescending(l => l.LaborQty * l.Rate).FirstOrDefault();
            result.Append(SaveLabor(employees, largestPos));
            if(result.Succeed)
            {
                if(result.Succeed)
                    MoveFromLocation(result);
                if (largestPos == null)
                    result.AddError("brak pozycji " + Program.AllLines.Count);
                else
                    result.Append(CreateUsableScrapInputDocument(largestPos.WorkOrderLine.SalesOrderLine, UsableScraps, ScrapMaterial));
                // Labels are printed only when a first printer is configured and every earlier
                // step succeeded.
                if (result.Succeed && !string.IsNullOrEmpty(DeviceConfig.Current.Printer1))
                    PrintScrapLabels(result, UsableScraps, Material);
            }
            return result;
        }

        /// <summary>
        /// Moves each used stock's full quantity out of its location with no destination, highest
        /// Id first. Afterwards it clears the program's stored used-stock list even if some moves
        /// failed.
        /// </summary>
        private void MoveFromLocation(Result result)
        {
            foreach (var stock in Program.UsedStocks.OrderByDescending(s => s.Id))
            {
                result.Append(Lorvirix.Manufacture.Location.Location.Move(
                    stock.Location,
                    null,
                    stock.Lot,
                    stock.Quantity,
                    employee: null
                    ));
            }
            ValsazaUsedStockData.Clear(Program.Shortcut);
        }

        /// <summary>
        /// Prints one label per offcut entry and appends each print result.
        /// </summary>
        public static void PrintScrapLabels( Result result, IEnumerable<UsableScrapData> scraps, Article material )
        {
            foreach (var scrap in scraps)
            {
                result.Append(scrap.PrintLabel(material));
            }
        }

        /// <summary>
        /// tworzy dokument przyjęciowy o pozycji brutto i taffli odpadu
        /// </summary>
        public static Result CreateUsableScrapInputDocument(SalesOrderLine largestPos, IList<UsableScrapData> scraps, Article material)
        {
            var result = new Result();
            // The offcut input document goes to the usable-offcut store and takes its contractor
            // from the largest line's sales order.
            var inputDoc = Logistyka.Web.Extensions.HmSystemExtensions.CreateHmDocument(Settings.ValsazaUsableStore,
                Settings.ValsazaUsableIssueDocumentDef, true, "Zwrot z RW", largestPos.Contractor);
            foreach (var scrap in scraps)
            {
                // Example: price 20, area 0.5, quantity 3 gives an item price of 10 and a net
                // value of 30.
                var price = material.GetPrice(PriceDef.GetOrCreate(ScrapPriceDefName)).NetValue;
                var qty = scrap.Quantity;
                var itemPrice = price * scrap.Area;
                var netValue = itemPrice * qty;
                inputDoc.Lines.Add(new HmDocumentLine()
                {
                    Article = material,
                    Shortcut = material.Shortcut,
                    DocumentKind = HMDocumentKind.Input,
                    Um = material.AlternativeUm.Shortcut,
                    Description = material.Name,
                    Quantity = qty,
                    Price = itemPrice,
                    NetValue = netValue,
                    Lot = scrap.LotShortcut
                });
            }

            // With no offcut entries, an empty successful result is returned and nothing is saved.
            if(!inputDoc.Lines.Any())
                return result;

            // The document is saved before being turned into a store document, which is then
            // linked as a child of the largest line's sales order document.
            inputDoc.Save();
            var inputSd = HMDocument.CreateStoreDocument(inputDoc);
            var storeDocRelation = DocumentRelation.Create(
                Settings.ValsazaUsableIssueRelationDocumentDef, 
                largestPos.Document,
                inputSd );
            inputSd.ChildRelations.Add(storeDocRelation);

            // Pairs each offcut with the store document line at the same index, so the converted
            // lines must keep the order of the scraps list.
            for (int i = 0; i < scraps.Count; i++)
            {
                var scrap = scraps[i];
                var sdLine = inputSd.Lines[i];
                sdLine.NativeFeatures["un_HDim"].Value = scrap.Dim1;
                sdLine.NativeFeatures["un_LDim"].Value = scrap.Dim2;
                sdLine.NativeFeatures["Pozycja"].Value = largestPos.OrdinalNo;
                // A new lot group carrying the offcut's lot code and the material id is set on the
                // line and used for the location move.
                var lot = new LotGroup() { Shortcut = scrap.LotShortcut, ArticleId = material.Id };
                sdLine.LotGroup = lot;
                var location = Lorvirix.Manufacture.Location.Location.Get(Settings.Instance.DefaultScrapLocation);
                // Offcuts are placed on the default scrap location only when that location exists;
                // a failed move stops the store document from being saved.
                if (location != null)
                    result.Append(Lorvirix.Manufacture.Location.Location.Move(null, location, lot, scrap.Quantity, employee: null));
            }
            // The store document is saved only when every location move succeeded.
            if (result.Fail)
                return result;
            result.Append(HMDocument.SaveStoreDocument(inputDoc, inputSd, DocumentState.Normal));

            return result;
        }

        /// <summary>
        /// Saves one labor record per registered line and, depending on settings, either issues
        /// material split by area and builds issue and input documents, or collects the labor into
        /// a ProgramIssue. A cutting-order program first gets an MM document and issues from the MM
        /// target store.
        /// </summary>
        private Result SaveLabor( IEnumerable<Employee> employees, CuttingLineData largestPos )
        {
            var result = new Result();
            List<Tuple<WorkOrder, WorkOrderIssue, Store>> issues = new List<Tuple<WorkOrder, WorkOrderIssue, Store>>();
            var pieceArea = PieceArea;
            var sheetArea = SheetArea;
            // Offcut area rounded to four decimals; it is taken off the sheet area before sharing,
            // and it is issued separately against the largest line.
            var eqArea = Math.Round(UsableScrapArea, 4);
            decimal sumReg = 0;
            // Only lines with labor or scrap entered are saved; lastLine is the one that absorbs
            // rounding.
            var lines = Program.Lines.Where(pl => pl.LaborQty + pl.ScrapQty > 0).ToArray();

            var lastLine = lines.LastOrDefault();

            var fromCuttingOrder = Program.HasCuttingOrder;
            var usedstocks = Program.UsedStocks.ToArray();
            var stock = usedstocks.FirstOrDefault();
            // The issue store comes from the location of the first used stock, and is null when
            // the program has none.
            var storeOut = stock != null ? stock.Location.Store : null;
            if(fromCuttingOrder)
            {
                Store mmStoreIn = Store.Get(Settings.Instance.CuttingOrderMmInStore);
                if(mmStoreIn == null)
                {
                    result.AddError("Nie wskazany - Cięcie szkła magazyn docelowy MM");
                    return result;
                }
                result.Append(CreateMmDocument(usedstocks, storeOut ?? new Store(), mmStoreIn));
                if (result.Fail)
                    return result;
                storeOut = mmStoreIn; //nowy magazyn wydania
            }
            // Collects labor per schedule for the branch without automatic issue documents, and is
            // saved at the end.
            ProgramIssue order = new ProgramIssue(
                    ProgramShortcut,
                    UsedSheetQty,
                    UsedSheetFam,
                    eqArea);
            var machine = DeviceConfig.Current.DefaultMachine;
            foreach (var line in lines)
            {
                // One timestamp serves as labor start and end and as the employee labor time.
                var now = Factory.DbNow;
                var labor = BaseLaborData.CreateWorkOrderLabor(line.RoutingLine, machine, line.LaborQty, line.ScrapQty, now, now);
                if (line.Schedule != null)
                {
                    labor.Schedule = line.Schedule;
                    labor.Machine = machine;
                }
                result.Append(labor.Save());
                // The result is cumulative, so once an earlier line has failed, later lines still
                // save labor but get no employee labor or issues.
                if (!result.Fail)
                {
                    
                    foreach (var employee in employees)
                    {
                        BaseLaborData.CreateEmployeeLabor(labor, employee, now);
                    }

                    //jeśli wystawianie RW/PW
                    if (Settings.Instance.ValsazaAutoRwPw)
                    {
                        // Example: sheet 6, offcut 1, so 5 is shared; pieceArea 4 and a line area
                        // of 1.5 give 5 / 4 × 1.5 = 1.875. The last line gets 5 minus the earlier
                        // sum, so the total matches 5 exactly despite rounding.
                        var allocatedQty = sheetArea - eqArea;
                        decimal issueQty = Math.Round(allocatedQty / pieceArea * line.Area, 4);

                        var diff = allocatedQty - sumReg;
                        if (line.Id == lastLine.Id)
                        {
                            //ostatnia pozycja otrzymuje obliczoną różnicą z poprzednich wyliczeń
                            issueQty = diff;
                        }

                        sumReg += issueQty;

                        // May add the material to the line's BOM when it is missing; a failed add
                        // fails the result and skips this issue.
                        var bomLine = GetBomLine(line, result);
                        // Without a used-stock store, the issue comes from the store on the line's
                        // sales order document.
                        IStore issueStore = storeOut ?? line.WorkOrderLine.SalesOrderLine.Document.Store;

                        if (!result.Fail)
                        {
                            var issueMain = CreateWorkOrderIssue(issueStore, labor, bomLine, issueQty);
                            // Lots are assigned before saving, using the issues already collected
                            // so that no lot quantity is counted twice.
                            AssignLot(issueMain, bomLine, issues, issueStore);
                            result.Append(issueMain.Save());
                            if (!result.Fail)
                                issues.Add(Tuple.Create(labor.WorkOrder, issueMain, (Store)issueStore));
                        }
                    }
                    else
                        order.AddLine(line.Schedule, labor);
                }
            }


            // Issues the offcut area against the largest line, only in automatic issue mode.
            if (eqArea > decimal.Zero && Settings.Instance.ValsazaAutoRwPw)
            {
                CreateUsableScrapIssues(largestPos, storeOut, eqArea, issues, result);
            }

            // A cutting order gets WZ documents; automatic mode gets issue-out documents followed
            // by input documents; otherwise the collected ProgramIssue is saved.
            if(fromCuttingOrder)
            {
                result.Append(CreateCuttingOrderWz(lines, issues));
            }
            else if (Settings.Instance.ValsazaAutoRwPw)
            {
                var storeDocuments = BaseLaborData.CreateIssueOutDocument(issues, Settings.ValsazaIssueDocumentDef, Settings.ValsazaIssueRelationDocumentDef, result, true).ToArray();
                //zmiana na przyjęcia
                result += CreateInputDocuments(issues);
            }
            else
                result.Append(order.Save());

            return result;
        }

        /// <summary>
        /// Builds an unsaved issue from the BOM line; the optional item replaces the BOM line's
        /// item.
        /// </summary>
        public static WorkOrderIssue CreateWorkOrderIssue(IStore store, WorkOrderLabor labor, BOMLine bomLine, decimal issueQty, Item item = null)
            => new WorkOrderIssue()
            {
                BOMLineId = bomLine.Id,
                Item = item ?? bomLine.Item,
                IssueQty = issueQty,
                IssueDate = DateTime.Now,
                Output = bomLine.Output,
                Input = bomLine.Input,
                Um = bomLine.Um,
                WorkOrder = labor.WorkOrder,
                WorkOrderLine = labor.WorkOrderLine,
                StoreId = store.Id,
                WorkOrderLabor = labor
            };

        /// <summary>
        /// Returns quietly when no manufacturing order definition is set, and fails when the input
        /// definition is missing. It then picks only issues that have a labor record and whose
        /// sales order uses the manufacturing order definition, so offcut issues, which have no
        /// labor, are left out.
        /// </summary>
        private Result CreateInputDocuments(List<Tuple<WorkOrder, WorkOrderIssue, Store>> issues)
        {
            var result = new Result();
            var orderDefShortcut = Settings.Instance.ManufactureOrderDef;
            if (string.IsNullOrEmpty(orderDefShortcut))
                return result;

            DocumentDef orderDef = DocumentDef.Get(orderDefShortcut);

            var inputDefShortcut = Settings.Instance.ManufactureOrderInputDocumentDef;
            if (string.IsNullOrEmpty(inputDefShortcut))
                return result.AddError("Nie wprowadzono definicji dokumentu przyjęcia.");
            DocumentDef inputDef = DocumentDef.Get(inputDefShortcut);

            var relationDef = GetRealtionDef(inputDef, orderDef, result);
            if (result.Fail)
                return result;

            var productionStore = Store.Get(Settings.Instance.ManufactureOrderInputStore);

            var manufactureIssue = issues.Where(iss =>
                (!iss.Item2.WorkOrderLabor.IsNullOrNew()) &&
                iss.Item1.SalesOrderDocument.DocumentDefId == orderDef.Id).ToArray();
            if(manufactureIssue.Any())
                CreateInputDocument(manufactureIssue, inputDef, relationDef, productionStore, result);
                    
            return result;
        }

        /// <summary>
        /// Saves every input issue first; if any fails, no document is built. Otherwise it builds
        /// the input document and prints receipt labels on the first printer.
        /// </summary>
        private void CreateInputDocument(
            IEnumerable<Tuple<WorkOrder, WorkOrderIssue, Store>> manufactureIssue,
            DocumentDef documentDef,
            RelationDef relationDef,
            Store store,
            Result result)
        {
            var issues = manufactureIssue.Select(iss => CreateInputIssue(store, iss)).ToArray();
            if (issues.Any(iss => iss == null))
            {
                result.AddError("Nie udało się zapisać przyjęcia z produkcji.");
                return;
            }
            BaseLaborData.CreateIssueInDocument(issues.Select( iss => new Tuple<WorkOrder, WorkOrderIssue, Store>(iss.WorkOrder, iss, iss.Store )), documentDef, relationDef, result);
            if(result.Succeed)
                result += Worm.Ui.Core.Reports.ReportHelper.QuickPrint(issues,  "EtykietaPrzychod", DeviceConfig.Current.Printer1);
        }

        /// <summary>
        /// Receives the labor quantity on the output BOM line, in pieces, with a lot code built
        /// from the database time to the millisecond. Its cost is the net value of the store lines
        /// behind the source issue. Returns null when saving fails.
        /// </summary>
        private static WorkOrderIssue CreateInputIssue(Store store, Tuple<WorkOrder, WorkOrderIssue, Store> iss)
        {
            var labor = iss.Item2.WorkOrderLabor;
            var outputBomline = iss.Item2.WorkOrderLine.BomLines.FirstOrDefault(bl => bl.Output);
            WorkOrderIssue issue = CreateWorkOrderIssue(store, labor, 
                outputBomline, labor.LaborQty);
            
            issue.Um = "szt";
            issue.Lot = Factory.DbNow.ToString("yyyyMMddHHmmssfff");
            issue.Cost = iss.Item2.StoreDocumentLines.Sum(sdl => sdl.StoreDocumentLine.NetValue);

            return issue.Save().Succeed ? issue : null;
        }

        /// <summary>
        /// Builds relation definitions from the configured store document definition to the main
        /// document of the first line's sales order, creates the issue-out documents, and then sets
        /// each document's description to its parent sales order's foreign number.
        /// </summary>
        private static Result CreateCuttingOrderWz(CuttingLineData[] cuttedLines, List<Tuple<WorkOrder, WorkOrderIssue, Store>> issues)
        {
            var result = new Result();

            var ruchWewDef = DocumentDef.Get( Settings.Instance.CuttingOrderStoreDocDef );
            var relationDef = GetRealtionDef(ruchWewDef, cuttedLines.FirstOrDefault().WorkOrderLine.SalesOrderLine.MainDocument.DocumentDef, result);
            if (result.Fail)
                return result;

            //wydania
            var storeDocuments = BaseLaborData.CreateIssueOutDocument(issues, ruchWewDef, relationDef, result, true, true).ToArray();
            if (result.Fail)
                return result;

            foreach (var storeDocument in storeDocuments.Select( d => d.StoreDocument ))
            {
                // Documents without a parent relation, or whose parent is not a sales order, keep
                // their description.
                var relation = storeDocument.ParentRelations.FirstOrDefault();
                if (relation == null)
                    continue;
                var salesOrder = DbObject<SalesOrder>.Get(relation.ParentId);
                if (salesOrder == null)
                    continue;

                storeDocument.Description = salesOrder.ForeignNumber;

                // The description is also written by a direct update, with apostrophes doubled
                // inside the quoted value.
                Factory.Provider.ExecuteNonQuery("UPDATE DokHandlowe SET Opis='" + salesOrder.ForeignNumber?.Replace("'", "''") + "' WHERE Id=" + storeDocument.Id );
            }

            return result;
        }

        /// <summary>
        /// Returns null and adds an error when the child definition is null or no relation exists
        /// between the two definitions.
        /// </summary>
        private static RelationDef GetRealtionDef( DocumentDef childDef, IDocumentDef parentDef, Result result)
        {
            RelationDef relationDef = null;
            if (childDef == null)
            {
                result.AddError("Nie znaleziona definicja dokumenutu o kodzie " + childDef?.Shortcut);
                return relationDef;
            }
            relationDef = ChildRelationDef.GetRelation(childDef.Id, parentDef.Id);
            if (relationDef == null)
            {
                var errMsg = "Nie znaleziono definicji relacji dokumentu " + childDef.Shortcut + "-" + parentDef.Shortcut;
                result.AddError(errMsg);
                return relationDef;
            }
            return relationDef;
        }

        /// <summary>
        /// Builds an issue for the offcut area on the largest line's BOM line. It is not saved here
        /// and has no labor; it is added to the list so the later document step includes it.
        /// </summary>
        private void CreateUsableScrapIssues(CuttingLineData largestPos, Store stockStore, decimal usableScrapArea, List<Tuple<WorkOrder, WorkOrderIssue, Store>> issues, Result result)
        {
            var wol = largestPos.WorkOrderLine;
            var bomLine = GetBomLine(largestPos, result);
            if (bomLine == null)
                return;

            var store = stockStore ?? wol.SalesOrderLine.Document.Store;
            var issue = new WorkOrderIssue()
            {
                BOMLineId = bomLine.Id,
                Item = bomLine.Item,
                IssueQty = usableScrapArea,
                IssueDate = Factory.DbNow,
                Output = bomLine.Output,
                Input = bomLine.Input,
                Um = bomLine.Um,
                WorkOrder = wol.WorkOrder,
                WorkOrderLine = wol,
                StoreId = store.Id,
            };
            AssignLot(issue, bomLine, issues, store);
            issues.Add(Tuple.Create(wol.WorkOrder, issue, (Store)store));
        }

        /// <summary>
        /// Utworzenie dokumentu magazynowego rozchodu/przychodu
        /// </summary>
        private Result CreateMmDocument(ValsazaUsedStockData[] usedStockDatas, Store outStore, Store inStore)
        {
            var result = new Result();
            var date = Factory.DbNow;
            // The MM definition is looked up by its fixed code, and its absence fails before
            // anything is built.
            var mmDef = DocumentDef.Get("MM");
            if (mmDef == null)
                return result.AddError("Brak definicji dokumentu 'MM'");
            var storeDocument = new Hydra.Enova.StoreDocument
            {
                Date = date,
                OperationDate = date,
                DocumentDef = mmDef,
                Store = outStore,
                StoreTo = inStore,
                Description = date.ToShortDateString(),
            };

            // One line per used stock, carrying its material, its area as quantity and its Ware as
            // lot code.
            foreach (var stock in usedStockDatas)
            {
                storeDocument.Lines.Add(CreateLine(storeDocument, stock.Material, stock.Area, stock.Ware));
            }
            result.Append(storeDocument.Save());
            return result;
        }

        /// <summary>
        /// Quantity is the absolute value of qty. The price comes from the document definition's
        /// price definition, or a blank one when none is set, and a lot group is attached only for
        /// a non-blank lot code.
        /// </summary>
        internal StoreDocumentLine CreateLine(StoreDocument storeDocument, Article article, decimal qty, string lotShortcut)
        {
            var val = (double)Math.Abs(qty);
            var priceDef = ((DocumentDef)storeDocument.DocumentDef).PriceDef ?? new PriceDef();
            var pr = article.GetPrice(priceDef);
            var result = new StoreDocumentLine()
            {
                Article = article,
                Description = article.Name,
                Quantity = val,
                Um = article.Um,
                Date = Factory.DbNow,
                Price = pr.Net,
            };

            if (!string.IsNullOrWhiteSpace(lotShortcut))
            {
                result.LotGroup = new LotGroup() { Shortcut = lotShortcut };
            }

            return result;
        }

        private BOMLine GetBomLine(CuttingLineData lineData, Result addResult)
        {
            // Finds the BOM line for the current material; when missing, it is added with the
            // sheet area as quantity and searched again, and is null if that add failed (its
            // errors go to addResult).
            var result = lineData.WorkOrderLine.BOM.ItemLines.FirstOrDefault(il => il.Item.Article.Id == Material.Id);
            if (result != null)
                return result;
            addResult.Append(AddItem(lineData.WorkOrderLine, Material.Shortcut, SheetArea, true));
            //Zarejestrowanie nowego indeksu
            result = lineData.WorkOrderLine.BOM.ItemLines.FirstOrDefault(il => il.Item.Article.Id == Material.Id);
            return result;
        }

        /// <summary>
        /// Splits an issue's quantity over the program's used stocks in order. Each stock's
        /// availability is its piece count converted by MaterialRate, minus what earlier collected
        /// issues already took from that lot. The share is then drawn from that lot's stock lines
        /// in the issue store, oldest first, one LotIssue per document line.
        /// </summary>
        private void AssignLot(WorkOrderIssue workOrderIssue, BOMLine bomLine, IEnumerable<Tuple<WorkOrder, WorkOrderIssue, Store>> issues, IStore store)
        {
            var issueQty = workOrderIssue.IssueQty; //tyle potrzeba
            var usedStocks = Program.UsedStocks.ToArray();

            // Snapshot of the lot issues already collected in the list; the issue being filled is
            // not in it.
            var concreteIssues = issues.SelectMany(iss => iss.Item2.LotIssues).ToArray();
            foreach (var stock in usedStocks)
            {
                if (issueQty == 0) //koniec
                    break;
                var lotGroup = LotGroup.GetOrCreate(stock.Ware); //pobranie partii
                var concreteQty = concreteIssues.Where(li => li.LotDocumentLine.LotGroup.Shortcut == lotGroup.Shortcut).Sum(li => li.Quantity);
                // Example: Quantity 3 with sheetQty 6 and materialQty 1 gives 3 × 6 / 1 = 18, and
                // 4 already issued from that lot leaves 14.
                var (materialQty, sheetQty) = stock.MaterialRate;
                //sztuki przeliczone na ilość materiału
                //i minus tyle co zostało zarejestrowane w zleceniach
                var availableQty = ((decimal)stock.Quantity * sheetQty / materialQty) - concreteQty;

                // Example: need 5 with 14 available gives 5; need 20 gives 14; a negative
                // availability gives 0.
                var availableQtyLeft = issueQty < availableQty ? issueQty : Math.Max(availableQty, decimal.Zero);
                // Stock entries of this lot in the issue store, ordered by date and grouped by
                // their source document line.
                var paraStocks = lotGroup.Stocks.Where(st => st.Store.Id == store.Id)
                    .OrderBy(s => s.Date)
                    .GroupBy(s => s.Line);
                foreach (var paraStock in paraStocks)
                {
                    if (availableQtyLeft == 0)
                        break;
                    var partAvailableQty = (decimal)paraStock.Sum(s => s.Available);
                    var first = paraStock.First();

                    // Takes off what earlier issues already drew from this exact document line.
                    var concreteLot = concreteIssues.Where(li =>
                            li.LotDocumentLine.Document.Id == first.StoreDocumentId && li.LotDocumentLine.LineNr == first.StoreDocumentLineNr)
                        .Sum(li => li.Quantity);
                    partAvailableQty -= concreteLot;



                    decimal qty;
                    // When the line covers the rest, the remainder is taken rounded to four
                    // decimals; otherwise the line's net availability is taken, never below zero.
                    if (availableQtyLeft <= partAvailableQty)
                    {
                        qty = Math.Round(availableQtyLeft, 4);
                        availableQtyLeft = 0;
                        issueQty -= qty;
                    }
                    else
                    {
                        qty = Math.Max(partAvailableQty, decimal.Zero);
                        availableQtyLeft -= qty;
                        issueQty -= qty;
                    }
                    // Lines already used up, or net negative after earlier issues, add no lot
                    // issue and take nothing off the counters.
                    if (qty <= decimal.Zero)
                        continue;

                    workOrderIssue.LotIssues.Add(new LotIssue()
                    {
                        LotDocumentLine = first.Line,
                        Quantity = qty,
                        Item = bomLine.Item,
                        Article = bomLine.Item.Article,
                        Store = (Store)first.Store,
                    });
                }
            }
        }

        /// <summary>
        /// Finds the item by code, creating it only when asked. It adds a BOM line with qty, or the
        /// BOM batch size when qty is null, and forces the line's unit to m2, saving only when it
        /// differs. A missing item adds an error.
        /// </summary>
        private static Result AddItem(
            WorkOrderLine wol,
            string shortcut,
            decimal? qty = null,
            bool createItem = false)
        {
            Result result = new Result();
            var bom = wol.BOM;
            var item = DbObject<Item>.Get(it => it.Shortcut == shortcut);
            if (item == null && createItem)
                item = GetOrCreateItem(shortcut, result);
            if (item != null)
            {
                var line = bom.AddLine(item, Convert.ToDecimal(qty ?? wol.BOM.BatchSize));
                if (line.Um != "m2")
                {
                    line.Um = "m2";
                    line.Save();
                }
            }
            else
                return result.AddError($"Brak indeksu o kodzie {shortcut}");
            return result;
        }

        /// <summary>
        /// Gets or creates the article by code and its item; an existing item is returned
        /// unchanged, while a new one is typed as manufactured, saved, and reported with an info
        /// message.
        /// </summary>
        private static Item GetOrCreateItem(string shortcut, Result result)
        {
            var article = Article.GetOrCreate(shortcut);
            var item = DbObject<Item>.GetOrCreate(it => it.ArticleId == article.Id);
            if (!item.IsNew)
                return item;
            item.Article = article;
            item.Type = ItemType.Manufacture;
            result.Append(item.Save());
            if (result.Succeed)
                result.AddInfo($"Utworzono indeks produkcyjny dla {article.Shortcut}");
            return item;
        }

        /// <summary>
        /// Prefills every program line with its full to-do quantity truncated to an integer, e.g.
        /// 7.6 becomes 7, and with zero scrap.
        /// </summary>
        public void FillLines()
        {
            foreach (var line in Program.Lines)
            {
                line.LaborQty = (int)line.ToDoQty;
                line.ScrapQty = 0;
            }
        }

        /// <summary>
        /// Trim removes only leading and trailing dashes, e.g. "-AB-C-" becomes "AB-C". Inner
        /// dashes remain, and the cached program is reset so it reloads with the new code, which
        /// the setter also writes to the cookie.
        /// </summary>
        public void ClearProgramCode()
        {
            //czyści znak '-', bo powoduje problem z filtrowaniem danych
            if (ProgramShortcut.Contains('-'))
            {
                ProgramShortcut = ProgramShortcut.Trim('-');
                _program = null;
            }
        }

        #endregion
    }
}
