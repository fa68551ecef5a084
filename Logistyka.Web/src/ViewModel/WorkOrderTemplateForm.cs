/*
 * Builds the two template issue steps on top of the shared WorkOrder form: ChooseLot lets the user
 * pick a package from a two-column table, and Last asks for the quantity and saves it. Each step
 * sets its own info text and return URL.
 */
using System.Linq;
using System.Web;
using Logistyka.Web.Controllers;
using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using Lorvirix.Manufacture.Business;

namespace Logistyka.Web.ViewModel
{
    public class WorkOrderTemplateForm : WorkOrderFormBase<WorkOrderTemplate>
    {
        public WorkOrderTemplateForm(WorkOrderIssueController controller) : base(controller)
        {
        }

        internal Form<WorkOrderTemplate> ChooseLot(WorkOrderTemplate model)
        {
            var form = WorkOrder(model);
            form.Info = "Wybierz partię";
            // Falls back to the TemplateIssue action when the model carries no return URL.
            form.ReturnUrl = model.ReturnUrl ?? _controller.UrlHelper.Action("TemplateIssue", "WorkOrderIssue");
            // A package with no items shows an empty lot.
            var tableBuilder = new TableBuilder<Package>(p => p.Id, new Column<Package>(p => p.Items.Select(i => i.LotShortcut).FirstOrDefault(), "Partia nastawu", "left"), new Column<Package>(p => p.Shortcut, "Partia zlecenia", "left"));
            // The table's row value is the package Id, matching the CurrentPackageId field it is
            // attached to.
            form.Field(m => m.CurrentPackageId).AvailableValues(m => m.Packages, tableBuilder);
            return form;
        }

        public Form<WorkOrderTemplate> Last(WorkOrderTemplate model)
        {
            var form = WorkOrder(model);
            form.Info = "Wprowadź ilość";
            // Step index 2 is written onto the form's model before the fields are added.
            form.Model.CurrentStep = 2;
            // Returning goes back to lot choice for the same work order and passes on the original
            // return URL.
            form.ReturnUrl = _controller.UrlHelper.Action("ChooseTemplateLot", "WorkOrderIssue",  new {model.WorkOrderId, model.ReturnUrl });

            // The shortcut is only displayed and not posted, while the quantity field submits the
            // form by itself.
            form.Field(m => m.PackageShortcut).ReadOnly().DontSend();
            form.Field(m => m.IssueQty).WithSubmit();
            form.NextButton = "Zapisz";
            return form;
        }
    }
}
