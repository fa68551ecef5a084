/*
 * Drives the label-printing wizard for packages of a work order line. After the work order is
 * checked, the user picks a package that still has labels to print, sets a label count and prints.
 * The PrintedLabelQty feature on each package is the shared counter. Packages lists only packages
 * whose Quantity exceeds it, SetLabelQty derives the default count from it, and Print raises it
 * after a successful print.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;
using Worm.Ui.Core.Reports;

namespace Logistyka.Web.Models
{
    [Description("Wydruk etykiet")]
    public class WorkOrderSubLabel : WorkOrderLabel
    {   public WorkOrderSubLabel() : base("ZP") {}
        /// <summary>
        /// Rebuilt on every access: a package with Quantity 12 and 12 labels already printed drops
        /// out of the list.
        /// </summary>
        public List<Package> Packages => WorkOrder.WorkOrderLine.Packages.Where(p => p.Quantity > p.Features[PrintedLabelQtyFDef].GetValue<int>()).ToList();
        public Package CurrentPackage => Package.GetOrCreate(CurrentPackageId);

        public static FeatureDef PrintedLabelQtyFDef => FeatureDef.Get(typeof(Package), "PrintedLabelQty");

        public int CurrentPackageId { get; set; }

        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case LotStepNo:
                        return "Wybierz partię do wydruku";
                    case LabelQtyStepNo:
                        return "Wprowadź ilość etykiet";
                    case LastStepNo:
                        return "Wydrukuj etykietę";
                }
                return base.StepInfo;
            }
        }

        [Display(Name = "Ilość")]
        public int LabelQty { get; set; }

        [Display(Name = "Partia zlecenia")]
        public string PackageShortcut => CurrentPackage?.Shortcut;

        [Display(Name = "Partia zlecenia")]
        public string NewShortcut { get; set; }

        protected internal override Result Valid()
        {
            var result = new Result();
            if (CurrentStep == WorkOrderStepNo)
            {
                result.Append(base.Valid());
                // The package check runs only when the base validation has passed, so base errors
                // are reported alone.
                if (result.Succeed && !Packages.Any())
                {
                    result.AddError("Aby wydrukować etykiety wygeneruj wcześniej partie (funkcja Półprodukt)");
                }
            }
            else
                result = base.Valid();
            // IsValid always mirrors the most recent validation, whichever step it ran for.
            IsValid = result.Succeed;
            return result;
        }

        public override void MoveNext()
        {
            IsValid = Valid().Succeed;
            // With exactly one package left there is nothing to pick, so it is selected here and
            // the step advances. The check below can then advance again, moving two steps in one
            // call unless the first increment already reached LastStepNo.
            if (IsValid && Packages.Count == 1 && CurrentStep == WorkOrderStepNo)
            {
                CurrentPackageId = Packages.First().Id;
                CurrentStep++;
            }

            if (CurrentStep != LastStepNo && IsValid) CurrentStep++;
        }

        public Result SetLabelQty()
        {
            var result = new Result();
            // Remaining labels for a pallet: with BoxPerPallet 12 and 5 already printed, LabelQty
            // is 7. An error is returned only when the result is exactly zero.
            LabelQty = BoxPerPallet - CurrentPackage.Features[PrintedLabelQtyFDef].GetValue<int>();
            if (LabelQty != 0) return result;
            return result.AddError("Nie ma podanej ilości kartonów na palecie w logistyce dla produktu");
        }

        public Result EditPackageShortcut()
        {
            // An empty or unchanged shortcut counts as success without saving the package.
            if (string.IsNullOrEmpty(NewShortcut) || NewShortcut == PackageShortcut) return new Result();
            var pack = CurrentPackage;
            pack.Shortcut = NewShortcut;
            return pack.Save();
        }

        public Result Print()
        {
            var result = CurrentPackage.QuickPrint("EtykietaMesGS1", DeviceConfig.Current.Printer1, null, LabelQty);
            if (!result.Succeed) return result;
            var printedQty = CurrentPackage.Features[PrintedLabelQtyFDef].GetValue<int>();
            // The counter is raised only after a successful print, by the full LabelQty that was
            // sent.
            CurrentPackage.Features[PrintedLabelQtyFDef].SetValue(printedQty + LabelQty).Save();
            return result;
        }
    }
}
