/*
 * Runs a three-step form that reads a lot number, asks for a label count and prints that many
 * labels. MoveNext checks the current step (existing lot, then a positive count) and advances on
 * success, while StepInfo and StepError give each step's prompt and error text. PrintLabel prints
 * through a report when the material's assortment is PRIROREN and an issue exists for the lot.
 * Otherwise it draws barcodes and material on a print document once per copy. Any exception
 * becomes an error in the returned Result.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Ui.Core.Reports;

namespace Logistyka.Web.Models
{
    public class LotLabelData : StepData
    {
        /// <summary>
        /// Kept only to echo the scanned text in the lot-step error message.
        /// </summary>
        private readonly string _scanedCode;

        public const int LotStepNo = 1;
        public const int QtyStepNo = 2;
        public const int LastStepNo = 3;

        public readonly LotGroup Lot;

        /// <summary>
        /// Null or non-positive values fail the quantity step and make both print loops run zero
        /// times.
        /// </summary>
        public int? Quantity;

        public LotLabelData()
        {
            Lot = new LotGroup();
        }

        public LotLabelData(LotGroup lot, int quantity) : this(LotStepNo, lot, quantity)
        {
        }

        /// <summary>
        /// This constructor leaves Lot null, which is why LotShortcut and Material fall back to an
        /// empty LotGroup.
        /// </summary>
        public LotLabelData(int currentStep, int? quantity) : base(currentStep)
        {
            Quantity = quantity;
        }

        public LotLabelData(int currentStep, LotGroup lot, int? quantity) : base(currentStep)
        {
            Lot = lot;
            Quantity = quantity;
        }

        public LotLabelData(int currentStep, string shortcut, int? quantity) : this(currentStep, quantity)
        {
            _scanedCode = shortcut;
            // If GetOrCreate returns a new lot for an unknown shortcut, the lot step rejects it
            // through IsNew.
            Lot = LotExtensions.GetOrCreate(shortcut);
        }

        public string LotShortcut => (Lot ?? new LotGroup()).Shortcut;
        
        public Article Material 
        {
            get
            {
                // A lot without an article resolves to an empty Article so feature lookups still
                // have an object.
                IArticle article = (Lot ?? new LotGroup()).Article;
                if (article == null) 
                    article = new Article();
                return (Article) article;
            }
        }

        /// <summary>
        /// The constant is on the left so a null feature value gives false instead of throwing.
        /// </summary>
        public bool IsPriroren => "PRIROREN".Equals(Material.NativeFeatures["Asortyment"].Value);

        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case LotStepNo:
                        return "Zeskanuj nr partii";
                    case QtyStepNo:
                        return "Wprowadź ilość etykiet";
                    case LastStepNo:
                        return "Zatwierdź, aby wydrukować";
                }
                return null;
            }
        }

        public override string StepError
        {
            get
            {
                // Messages exist only for the two steps that MoveNext validates; other steps
                // return null.
                switch (CurrentStep)
                {
                    case LotStepNo:
                        return $"Błędna partia: {_scanedCode}";
                    case QtyStepNo:
                        return "Ilość etykiet musi być wieksza od 0";
                }
                return null;
            }
        }

        public override void MoveNext()
        {
            switch (CurrentStep)
            {
                case LotStepNo:
                    IsValid = !Lot.IsNew;
                    break;
                case QtyStepNo:
                    IsValid = Quantity > 0;
                    break;
            }
            // Steps without a check keep the previous IsValid value.
            if (IsValid && CurrentStep != LastStepNo)
                CurrentStep++;
        }


        public Result PrintLabel(string printer = null)
        {
            var result = new Result();
            try
            {
                // Priroren lots print through a report with one entry per label, but only when an
                // issue for the lot exists; otherwise the plain label below is printed.
                if (IsPriroren)
                {
                    var issue = DbObject<WorkOrderIssue>.Get(iss => iss.Lot == LotShortcut);
                    if (issue != null)
                    {
                        var issues = new List<object>();
                        // With a null Quantity the comparison is false, so the report gets an
                        // empty list.
                        for (var i = 0; i < Quantity; i++)
                            issues.Add(issue);

                        return ReportHelper.QuickPrint(issues, "EtykietaPriroren",
                            printer ?? DeviceConfig.Current.Printer1);
                    }
                }
                var printDoc = LotPrint.CreatePrintDocument(printer);
                // The handler draws one page per Print call, so each pass of the loop below
                // produces one label.
                printDoc.PrintPage += (sender, e) =>
                {
                    using (var lotPrint = new LotPrint())
                    {
                        lotPrint.Init(e, 13f);
                        lotPrint.PrintBarcodes(LotShortcut);
                        lotPrint.PrintMaterial(Material);
                    }
                };
                var copyNo = 0;
                while (copyNo++ < Quantity)
                {
                    // Each job name joins database time, the 1-based copy number and the total, so
                    // copy 2 of 3 ends in "23".
                    printDoc.DocumentName = $"etykieta{Factory.DbNow:yyyyMMddHHmmss}{copyNo}{Quantity}";
                    printDoc.Print();
                }
            }
            catch (Exception ex)
            {
                // Failures from either print path are reported through the Result instead of being
                // thrown.
                LotPrint.AddStackTrace(ex, result);
            }
            return result;
        }
    }
}
