/*
 * Drives a five-step scanner wizard in which each MoveNext call validates only the current step
 * before advancing, and the lot step can skip store selection. The scanned worker ids, lot
 * shortcut, store id and quantity are kept as plain properties. The article, lot, store and
 * employee objects are resolved again from them on every read. Save relies on the quantity already
 * checked as positive and on the chosen store, so it belongs after the last step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Worm;
using Worm.Features;
using Worm.Ui.Core.Reports;
using Lorvirix.Manufacture.Business;
using Employee = Lorvirix.Manufacture.Business.Employee;

namespace Logistyka.Web.Models.Campaign
{
    /// <summary>
    /// Scanner wizard that reclassifies a PRIROREN lot: it checks an authorised worker, the lot,
    /// the store and the quantity, then saves two store documents and prints labels.
    /// </summary>
    public class ChangeLotKind : StepData
    {
        /// <summary>
        /// Step numbers in wizard order. MoveNext stops advancing at LastStepNo, so this class
        /// never moves CurrentStep past it.
        /// </summary>
        public const int EmployeeStepNo = 1;
        public const int LotStepNo = 2;
        public const int StoreStepNo = 3;
        public const int QtyStepNo   = 4;
        public const int LastStepNo  = 5;

        public override string  StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case EmployeeStepNo:
                        return "Odczytaj kod użytkownika uprawnionego do przekwalfikowania";
                    case LotStepNo:
                        return "Odczytaj numer partii";
                    case StoreStepNo:
                        return "Wybierz magazyn";
                    case QtyStepNo:
                        // Second-category lots are counted in sheets and the others in labels. For
                        // the other categories the same Quantity becomes the number of labels
                        // printed in Save.
                        return Category == ProductCategory.Second ? "Podaj ilość formatek" : "Wprowadź ilość etykiet";
                    case LastStepNo:
                        return "Zapisz";
                    default:
                        return base.StepInfo;
                }
            }
        }

        public override string StepError
        {
            get
            {
                // Shows errors for the current step only, because Valid checks nothing beyond
                // CurrentStep.
                return Valid().ToString();
            }
        }

        public static Worm.Features.FeatureDef AllowChangeFeatureDef { get { return Worm.Features.FeatureDef.Get(typeof(Employee), Settings.Instance.AllowChangeKindFDef); } }

        public int    StoreId { get; set; }
        public string LotShortcut { get; set; }

        /// <summary>
        /// Falls back to an unsaved Article when the lot has none, so Category reports None instead
        /// of failing on null.
        /// </summary>
        public Article  Article => (Article) (Lot.Article ?? new Article());
        public LotGroup Lot     => LotGroup.GetOrCreate(LotShortcut);
        public Store    Store => Store.GetOrCreate(StoreId); 
        public int      Quantity { get; set; }
        /// <summary>
        /// Converts pieces to square metres with the article's m2 rate; for example, 10 pieces at a
        /// rate of 0.5 give 5 m2. This is the quantity of the first document in Save.
        /// </summary>
        public decimal  QtyM2   => Quantity * LotGroup.GetArticleUmRate(Article, "m2").Rate;
        /// <summary>
        /// None when there is no real article, Second when the scanned lot shortcut equals the
        /// article barcode, and God when it differs.
        /// </summary>
        public ProductCategory Category => !Article.IsNew ? Article.Barcode != LotShortcut ? ProductCategory.God : ProductCategory.Second : ProductCategory.None;
        public bool     IsPriroren => "PRIROREN".Equals(Article.NativeFeatures["Asortyment"].Value);
        public IEnumerable<IStore> Stores => Lot.Stocks.Select(s => s.Store).Distinct();
        /// <summary>
        /// Sums what is available in the chosen store, counted in pieces. Rows already in szt count
        /// as they are and other rows are multiplied by the szt rate; for example, 2.5 at rate 4
        /// adds 10.
        /// </summary>
        public double  StockQty => Lot.Stocks.Where(s => s.StoreId == StoreId).Sum(s => s.Um == "szt" ? s.Available : s.Available * (double) LotGroup.GetArticleUmRate((Article) s.Article, "szt").Rate);
        public int     EmployeeId { get; set; }
        public int     MasterEmployeeId { get; set; }
        public Employee Employee => Employee.GetOrCreate(EmployeeId);
        public Employee MasterEmployee => Employee.GetOrCreate(MasterEmployeeId);

        private Result Valid()
        {
            var res = new Result();
            switch (CurrentStep)
            {
                case EmployeeStepNo:
                {
                    // Authorisation is read from the employee found by MasterEmployeeId, and a
                    // feature with no value counts as not allowed.
                    if (!(bool) (MasterEmployee.Features[AllowChangeFeatureDef].Value ?? false))
                        res.AddError("Odczytany użytkownik nie ma prawa do przekwalfikowania.");
                    break;
                }
                case LotStepNo:
                {
                    // An unknown shortcut is reported before the Asortyment feature is checked,
                    // since a new lot has no real article behind it.
                    if (Lot.IsNew)
                        res.AddError("Błędny numer partii " + ScanedCode);
                    else if (!IsPriroren)
                        res.AddError("Nie odczytano partii PRIROREN (cecha Asortyment != PRIROREN)");

                    break;
                }
                case StoreStepNo:
                {
                    if (Store.IsNew)
                        res.AddError("Nie wybrano magazynu");
                    break;
                }
                case QtyStepNo:
                {
                    // Checking the lower bound first keeps the division by Quantity in Save away
                    // from zero.
                    if (Quantity <= 0)
                    {
                        res.AddError("Ilość musi być większa od zera");
                    }
                    else if (Quantity > StockQty)
                    {
                        res.AddError("Ilość przekracza ilość w partii");
                    }

                    break;
                }
                    
            }

            return res;
        }

        public override void MoveNext()
        {
            IsValid = Valid().Succeed;
            // When exactly one store holds the lot, the store step is filled in and skipped, so
            // step 2 becomes 3 here and then 4 below.
            if (IsValid && CurrentStep == LotStepNo && Stores.Count() == 1)
            {
                CurrentStep++;
                StoreId = Stores.First().Id;
            }
            if (IsValid && CurrentStep != LastStepNo)
                CurrentStep++;
        }

        public Result Save()
        {
            // The first document, built with the output definition, takes the lot out in m2 under
            // the scanned shortcut. Its saved net value then prices the second document.
            var inpDoc   = Store.CreateHmDocument(NamedEnovaObject<DocumentDef>.Get(Settings.Instance.PrirorenChangeKindOutputDocDef), false, "Przekwalifikowanie Priroren");
            inpDoc.Lines.Add(new HmDocumentLine
            {
                Article = Article, Quantity = (double)QtyM2,
                Lots =
                {
                    new HMDocumentLot {Shortcut = Article.Shortcut, Quantity = (double)QtyM2, Lot = LotShortcut}
                }
            });
            var res = HMDocument.SaveStoreDocument(inpDoc);
            var doc = res.Data as StoreDocument;
            // If the first save fails, the method returns before the second document is written or
            // any label is printed.
            if(res.Fail)
                return res;
            // The second document brings the same article back in pieces and carries the first
            // document's whole net value, so Price is the value per piece; for example, 120 over
            // 10 pieces gives 12.
            var outDoc = Store.CreateHmDocument(NamedEnovaObject<DocumentDef>.Get(Settings.Instance.PrirorenChangeKindInputDocDef), true, "Przekwalifikowanie Priroren");
            outDoc.Lines.Add(new HmDocumentLine
            {
                Article = Article, Quantity = Quantity,
                Lot = Category == ProductCategory.Second ? $"PK{Factory.DbNow:ddHHmmssfff}{(MasterEmployee.IsNew ? Employee : MasterEmployee).Id:D3}" : Article.Barcode,
                Price = (double)(doc.NetValue / Quantity),
                NetValue = (double)doc.NetValue,
                Um = "szt"
            });
            res = HMDocument.SaveStoreDocument(outDoc);
            if (res.Fail)
                return res;

            List<object> labels = new List<object>();
            // The Second category prints two labels and the others print one per piece. Every
            // label is the same first line of the second document.
            var labelsQty = Category == ProductCategory.Second ? 2 : Quantity;
            for (int i = 0; i < labelsQty; i++)
                labels.Add(outDoc.Lines.FirstOrDefault());

            return ReportHelper.QuickPrint(labels, "EtykietaPkPriroren", DeviceConfig.Current.Printer1);
        }
    }
}
