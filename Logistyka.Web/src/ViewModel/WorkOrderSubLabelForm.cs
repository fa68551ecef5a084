using System.Linq;
using Logistyka.Web.Models;
using Worm;

namespace Logistyka.Web.ViewModel
{
    public partial class WorkOrderSubLabelForm
    {
        /// <summary>
        /// Package choice step: the user picks a package of the order, and its Id becomes
        /// CurrentPackageId.
        /// </summary>
        internal Form<WorkOrderSubLabel> Package(WorkOrderSubLabel model)
        {
            var form = WorkOrder(model);
            form.Info = "Wybierz partię";
            form.ReturnUrl = model.ReturnUrl ?? _controller.UrlHelper.Action("SelectWorkOrder", "WorkOrderIssue");
            var tableBuilder = new TableBuilder<Lorvirix.Manufacture.Business.Package>(p => p.Id,
                new Column<Lorvirix.Manufacture.Business.Package>(p => p.Items.FirstOrDefault().LotShortcut, "Partia nastawu", "left"),
                new Column<Lorvirix.Manufacture.Business.Package>(p => p.Shortcut, "Partia zlecenia", "left"));
            form.Field(m => m.CurrentPackageId).AvailableValues(m => m.Packages, tableBuilder)
                .WithValidate(m => m.CurrentPackageId <= 0 ? new Result().AddError("Nie wybrano partii") : new Result());
            return form;
        }

        /// <summary>
        /// The quantity of the chosen package, shown read only.
        /// </summary>
        private void CreateQtyField(Form<WorkOrderSubLabel> form)
        {
            form.Field(m => m.CurrentPackage.Quantity).WithLabel("Ilość w partii").ReadOnly().DontSend();
        }
    }
}
