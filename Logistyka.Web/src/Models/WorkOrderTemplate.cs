using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.Models
{
    /// <summary>
    /// Output registered on a package (lot) of the work order chosen from a list: the output is
    /// saved as in WorkOrderOutput, with the package shortcut as the lot.
    /// </summary>
    [Description("Rejestracja z nastawu")]
    public class WorkOrderTemplate : WorkOrderOutput
    {
        /// <summary>
        /// Packages of the order line that are not closed yet.
        /// </summary>
        public List<Package> Packages => WorkOrder.WorkOrderLine.Packages
            .Where(p => DoneFDef == null || !p.Features[DoneFDef].GetValue<bool>()).ToList();

        public int CurrentPackageId { get; set; }

        public Package CurrentPackage => Packages.FirstOrDefault(p => p.Id == CurrentPackageId);

        [Display(Name = "Partia zlecenia")]
        public string PackageShortcut => CurrentPackage?.Shortcut;

        public new Result Save()
        {
            var result = new Result();
            if (CurrentPackage == null)
                return result.AddError("Nie wybrano partii");
            if (IssueQty <= 0)
                return result.AddError("Ilość musi być większa od 0");
            LotNumber = IssueDescription = PackageShortcut;
            return base.Save();
        }
    }
}
