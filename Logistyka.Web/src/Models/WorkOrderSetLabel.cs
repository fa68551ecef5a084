using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Logistyka.Web.Extensions;
using Worm;
using Worm.Ui.Core.Reports;

namespace Logistyka.Web.Models
{
    /// <summary>
    /// Labels of a set work order (ZPZ): the lot is typed in, then LabelQty set labels of that lot
    /// are printed.
    /// </summary>
    [Description("Wydruk etykiet zestawów")]
    public class WorkOrderSetLabel : WorkOrderLabel
    {
        private const string SetLabelReport = "EtykietaMesZestaw";

        public WorkOrderSetLabel() : base(SetDocumnetType)
        {
        }

        [Display(Name = "Partia")]
        public string Lot { get; set; }

        [Display(Name = "Ilość etykiet")]
        public int LabelQty { get; set; }

        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case LotStepNo:
                        return "Wprowadź partię i ilość etykiet";
                    case LastStepNo:
                        return "Wydrukuj etykietę";
                }
                return base.StepInfo;
            }
        }

        protected internal override Result Valid()
        {
            if (CurrentStep < LotStepNo)
                return base.Valid();
            var result = new Result();
            if (string.IsNullOrWhiteSpace(Lot))
                result.AddError("Nie podano partii");
            if (LabelQty <= 0)
                result.AddError("Ilość etykiet musi być większa od zera");
            return result;
        }

        /// <summary>
        /// Prints the set label of the lot of the order's product on the terminal's first printer.
        /// </summary>
        public Result Print()
        {
            var result = Valid();
            if (result.Fail)
                return result;
            var lot = Lot.CleanLot().GetOrCreate(PwtStore, Item.ArticleId);
            if (lot.IsNew)
                return result.AddError("Nie znaleziono partii " + Lot);
            return ReportHelper.QuickPrint(lot, SetLabelReport, DeviceConfig.Current.Printer1,
                new[] { new[] { "prLabelQty", LabelQty.ToString() } });
        }
    }
}
