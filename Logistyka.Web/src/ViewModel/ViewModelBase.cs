/*
 * Builds the declarative forms for the work-order screens. Each method creates a Form over a
 * model, registers fields with labels, visibility predicates, validation and read-only or hidden
 * flags, then sets title, info text, return link and buttons. FormBase keeps the session
 * controller used for all URL building. WorkOrderFormBase supplies the shared work-order header
 * that the label forms extend, while WorkOrderListForm builds its list, details and process
 * screens on GetForm, which always adds RequiredDate and DocumentType as hidden fields.
 */
using Logistyka.Web.Controllers;
using Logistyka.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;
using Worm.Ui.Core;

namespace Logistyka.Web.ViewModel
{
    public class FormBase
    {
        /// <summary>
        /// Supplies the UrlHelper and Url used for every return link and action URL in the derived
        /// forms.
        /// </summary>
        protected readonly SessionController _controller;

        #region const
        /// <summary>
        /// Composite format: {0} goes in the subdued subcolor span and {1} in the highlighted
        /// special span.
        /// </summary>
        protected const string TitleFormat = "<span style=\"font-size: 0.9em\"><span class=\"subcolor\">{0}</span><span class=\"special font\">{1}</span></span> ";

        #endregion
        public FormBase(SessionController controller)
        {
            _controller = controller;
        }
    }

    public class WorkOrderFormBase<T> : FormBase where T : WorkOrderDataBase, new()
    {
        public WorkOrderFormBase(SessionController controller) : base(controller) { }
        /// <summary>
        /// Virtual so derived forms can add fields after the shared header; the default return link
        /// points to the module's Home/Submenu page unless the model carries its own ReturnUrl.
        /// </summary>
        internal virtual Form<T> WorkOrder(T model)
        {
            Form<T> form = new Form<T>
            {
                Model = model ?? new T(),
                ReturnUrl = model.ReturnUrl ?? _controller.UrlHelper.Action("Submenu", "Home", new
                {
                    category = model.Module
                }),
                Info = "Odczytaj zlecenie",
            };
            // A T without a DescriptionAttribute passes a null title.
            form.SetTitle(TypeHelper.GetAttribute<System.ComponentModel.DescriptionAttribute>(typeof(T))?.Description);

            // WorkOrderId is registered three times with different predicates: this hidden copy
            // when the model is valid with a nonzero id, the prefix-trigger copy while the order
            // is new or invalid, and the labelled entry only for a new order.
            form.Field(m => m.WorkOrderId).RenderIf(m => m.IsValid && m.WorkOrderId != 0).Hidden();
            form.Field(m => m.CurrentStep).Hidden();
            form.Field(m => m.DocumentType).Hidden();
            form.Field(m => m.ScanedCode).Hidden();
            form.Field(m => m.ReturnUrl).Hidden();

            // The trigger prefix comes from the application settings.
            form.Field(m => m.WorkOrderId).PrefixTrigger(Settings.Instance.WorkOrderPrefix).RenderIf(m => m.WorkOrder.IsNew || !m.IsValid).Hidden();
            // For a new order the visible entry shows StepInfo as its info and validates through
            // the model's Valid().
            form.Field(m => m.WorkOrderId)
                .WithLabel("Zlecenie")
                .WithInfo(m => m.StepInfo)
                .WithValidate(m => m.Valid())
                .RenderIf(m => m.WorkOrder.IsNew)
                .DontSend();
            // Once an order is loaded, read-only order and product shortcuts replace the entry
            // field.
            form.Field(m => m.WorkOrder.Shortcut)
                .WithLabel("Zlecenie")
                .RenderIf(m => !m.WorkOrder.IsNew)
                .ReadOnly().DontSend();
            form.Field(m => m.Item.Shortcut)
                .WithLabel("Produkt")
                .RenderIf(m => !m.WorkOrder.IsNew)
                .ReadOnly().DontSend();
            return form;
        }
    }

    public class WorkOrderListForm : FormBase
    {
        public WorkOrderListForm(SessionController controller) : base(controller) { }

        public Form<WorkOrderListModel> List(WorkOrderListModel model)
        {
            var form = GetForm(model);
            String attr = TypeHelper.GetAttribute<System.ComponentModel.DescriptionAttribute>(typeof(WorkOrderListModel))?.Description;
            // The title is raw HTML: description and module name, then a read-only RequiredDate
            // input formatted yyyy-MM-dd that carries the date filter.
            form.Title = $"<span class=\"subcolor\">{attr} {model.Module.GetDescription()} </span>"
                + $"<input id=\"RequiredDate\" name=\"RequiredDate\" class=\"special font date dateFilter\" value=\"{model.RequiredDate:yyyy-MM-dd}\" readOnly/>";
            form.Info = "Wybierz zlecenie";

            // The order is picked from a table of model.Orders keyed by Id, showing number,
            // product shortcut and planned quantity.
            form.Field(m => m.WorkOrderId).AvailableValues(m => m.Orders, new TableBuilder<WorkOrder>(a => a.Id,
                new Column<WorkOrder>(lm => lm.Shortcut, "Numer"),
                new Column<WorkOrder>(lm => lm.WorkOrderLine.Product.Shortcut, "Produkt"),
                new Column<WorkOrder>(lm => lm.WorkOrderLine.PlanQty, "Ilość plan"))).
                    WithValidate(m => m.Valid());
            return form;
        }

        /// <summary>
        /// Shows the order header, a material sufficiency message and action buttons chosen by
        /// document type; back leads to the Orders list for the order's required date.
        /// </summary>
        public Form<WorkOrderListModel> Details(WorkOrderListModel model)
        {
            var form = WorkOrderForm(model);
            // The field is a computed sentence, not a property, and its CSS class follows
            // HasMaterials: false gives "Za mała ilość ..." styled "message error", true gives
            // "Wystarczająca ilość ..." styled "message success".
            form.Field(m => (m.HasMaterials ? "Wystarczająca ilość" : "Za mała ilość") + " składników do realizacji zlecenia")
                .WithLabel("Zużycie")
                .WithButton("Lista")
                .WithClass("message " + (model.HasMaterials ? "success" : "error")).ReadOnly().DontSend();
            form.SetTitle("Zlecenie " + model.WorkOrder.Shortcut);

            form.ReturnUrl = _controller.UrlHelper.Action("Orders", "WorkOrderIssue", new
            {
                requiredDate = model.WorkOrder.RequiredDate,
                documentType = model.DocumentType
            });
            form.Info = "Wybierz czynność";
            form.NextButton = "";
            // Every action below receives this OrderDetails link as returnUrl, pointing back to
            // this screen for the same order and document type.
            string returnUrl = ActionReturnUrl(model);
            // ZPZ gets execute, close and process list; ZPN adds a waste issue; ZP adds
            // sub-product, template lot and label printing. Any other document type gets no action
            // buttons.
            switch (model.DocumentType)
            {
                case "ZPZ":
                    form.ActionButton("Wykonanie", _controller.Url.Action("Create", "WorkOrderIssue",
                        new { documentType = "ZPZ", workOrderId = model.WorkOrderId, step = (int)WorkStep.Execute, returnUrl }));
                    form.ActionButton("Zamknięcie", _controller.Url.Action("Close", "WorkOrderIssue",
                        new { documentType = "ZPZ", workOrderId = model.WorkOrderId, returnUrl, step = (int)WorkStep.Execute }));
                    form.ActionButton("Lista procesów", _controller.Url.Action("Index", "Task", new { workOrderId = model.WorkOrderId, returnUrl }));
                    break;
                case "ZPN":
                    form.ActionButton("Strata", _controller.Url.Action("Issue", "WorkOrderIssue",
                        new { documentType = "ZPN", issueType = InputIssueType.Waste, workOrderId = model.WorkOrderId, returnUrl, step = (int)WorkStep.Execute }));
                    // Unlike the other types, ZPN execution starts at WorkStep.GetLabels rather
                    // than Execute.
                    form.ActionButton("Wykonanie", _controller.Url.Action("Create", "WorkOrderIssue",
                        new { documentType = "ZPN", workOrderId = model.WorkOrderId, returnUrl, step = (int)WorkStep.GetLabels }));
                    form.ActionButton("Zamknięcie", _controller.Url.Action("Close", "WorkOrderIssue",
                        new { documentType = "ZPN", workOrderId = model.WorkOrderId, returnUrl, step = (int)WorkStep.Execute }));
                    form.ActionButton("Lista procesów", _controller.Url.Action("Index", "Task", new { workOrderId = model.WorkOrderId, returnUrl }));
                    break;
                case "ZP":

                    form.ActionButton("Półwyrób", _controller.Url.Action("SubProduct", "WorkOrderIssue",
                        new { documentType = "ZP", workOrderId = model.WorkOrderId, returnUrl, step = (int)WorkStep.Execute }));
                    form.ActionButton("Wykonanie", _controller.Url.Action("Create", "WorkOrderIssue",
                        new { documentType = "ZP", workOrderId = model.WorkOrderId, returnUrl, step = (int)WorkStep.Execute }));
                    form.ActionButton("Zamknięcie", _controller.Url.Action("Close", "WorkOrderIssue",
                        new { documentType = "ZP", workOrderId = model.WorkOrderId, returnUrl, step = (int)WorkStep.Execute }));
                    // The template-lot link is the only one in this case without a step value.
                    form.ActionButton("Pobranie na wzory", _controller.Url.Action("ChooseTemplateLot", "WorkOrderIssue",
                        new { documentType = "ZP", workOrderId = model.WorkOrderId, returnUrl }));
                    form.ActionButton("Wydruk etykiet", _controller.Url.Action("ChoosePackage", "WorkOrderIssue",
                        new { documentType = "ZP", workOrderId = model.WorkOrderId, returnUrl, step = (int)WorkStep.Execute }));
                    form.ActionButton("Lista procesów", _controller.Url.Action("Index", "Task", new { workOrderId = model.WorkOrderId, returnUrl }));
                    break;
            }
            return form;
        }

        internal string ActionReturnUrl(WorkOrderListModel model)
        {
            // Only order id and document type go into the link; the required date is not included.
            return _controller.UrlHelper.Action("OrderDetails", "WorkOrderIssue", new { workOrderId = model.WorkOrderId, documentType = model.DocumentType });
        }

        /// <summary>
        /// Shared header for Details and Processes: hidden id plus read-only order shortcut,
        /// product shortcut and planned quantity, on top of GetForm's hidden fields.
        /// </summary>
        private Form<WorkOrderListModel> WorkOrderForm(WorkOrderListModel model)
        {
            var form = GetForm(model);

            form.Field(m => m.WorkOrderId).Hidden();
            form.Field(m => m.WorkOrder.Shortcut).WithLabel("Zlecenie").ReadOnly().DontSend();
            form.Field(m => m.Item.Shortcut).WithLabel("Produkt").ReadOnly().DontSend();
            form.Field(m => m.WorkOrderLine.PlanQty).WithLabel("Ilość plan").ReadOnly().DontSend();
            return form;
        }

        private Form<WorkOrderListModel> GetForm(WorkOrderListModel model)
        {
            // A null model is replaced by an empty one; callers may override the default
            // Home/Submenu return link.
            var data = model ?? new WorkOrderListModel();

            var form = new Form<WorkOrderListModel>
            {
                Model = data,
                ReturnUrl = _controller.UrlHelper.Action("Submenu", "Home", new
                {
                    category = data.Module
                }),
            };

            form.Field(m => m.RequiredDate).Hidden();
            form.Field(m => m.DocumentType).Hidden();
            return form;
        }

        public Form<WorkOrderListModel> Processes(WorkOrderListModel model)
        {
            Form<WorkOrderListModel> form = WorkOrderForm(model);
            form.SetTitle("Procesy zlecenia " + model.WorkOrder.Shortcut);
            // Back returns to OrderDetails for the same order, date and document type.
            form.ReturnUrl = _controller.UrlHelper.Action("OrderDetails", "WorkOrderIssue", new
            {
                requiredDate = model.WorkOrder.RequiredDate,
                documentType = model.DocumentType,
                workOrderId = model.WorkOrderId
            });
            form.Info = "Wybierz proces";
            form.Field(m => m.RoutingLineId).AvailableValues(m => m.RoutingLines, new TableBuilder<RoutingLine>(
                    m => m.Id, new Column<RoutingLine>(m => m.Shortcut, "Kod"),
                new Column<RoutingLine>(m => m.Name, "Nazwa"))).WithValidate(m =>
            {
                // Validation fails with "Nie wybrano procesu" until a routing line is chosen.
                if (m.RoutingLineId.HasValue == false)
                {
                    return new Result().AddError("Nie wybrano procesu");
                }
                return new Result();
            });
            return form;
        }
    }

    /// <summary>
    /// Two-step label entry: InputLot collects the lot and label quantity, PrintLot shows both
    /// read-only with a "Drukuj" button and leads back to InputLot.
    /// </summary>
    public class WorkOrderSetLabelForm : WorkOrderFormBase<WorkOrderSetLabel>
    {
        public WorkOrderSetLabelForm(WorkOrderIssueController controller) : base(controller) { }

        internal Form<WorkOrderSetLabel> InputLot(WorkOrderSetLabel model)
        {
            var form = WorkOrder(model);
            form.Info = "Wprowadź partię";
            // A return URL on the model wins; otherwise back goes to PrintSetLabel for the
            // document type.
            form.ReturnUrl = model.ReturnUrl ?? _controller.UrlHelper.Action("PrintSetLabel", "WorkOrderIssue", new
            {
                documentType = model.DocumentType,
            });
            form.Field(m => m.Lot);
            form.Field(m => m.LabelQty).WithSubmit();
            return form;
        }

        internal Form<WorkOrderSetLabel> PrintLot(WorkOrderSetLabel model)
        {
            var form = WorkOrder(model);
            // Passes the original returnUrl along so InputLot can still fall back to the first
            // caller.
            form.ReturnUrl = _controller.UrlHelper.Action("InputLot", "WorkOrderIssue", new
            {
                workOrderId = model.WorkOrderId,
                documentType = model.DocumentType,
                returnUrl = model.ReturnUrl
            });
            form.Info = "Drukuj";
            form.Field(m => m.Lot).ReadOnly();
            form.Field(m => m.LabelQty).ReadOnly();
            // The next button's text comes from a function of the model, here always "Drukuj".
            form.GetNextButton((m) => "Drukuj");
            return form;
        }
    }
    public partial class WorkOrderSubLabelForm : WorkOrderFormBase<WorkOrderSubLabel>
    {
        public WorkOrderSubLabelForm(WorkOrderIssueController controller) : base(controller) { }

        internal override Form<WorkOrderSubLabel> WorkOrder(WorkOrderSubLabel model)
        {
            var form = base.WorkOrder(model);
            // The current package id is carried as a hidden field on every step except Execute.
            form.Field(m => m.CurrentPackageId).RenderIf(m => m.CurrentStep != (int)WorkStep.Execute).Hidden();
            return form;
        }
        internal Form<WorkOrderSubLabel> Quantity(WorkOrderSubLabel model)
        {
            var form = WorkOrder(model);
            form.Info = "Rejestracja";
            // Back goes to package choice for the same order, keeping the original return URL.
            form.ReturnUrl = _controller.UrlHelper.Action("ChoosePackage", "WorkOrderIssue", new
            {
                workOrderId = model.WorkOrderId,
                returnUrl = model.ReturnUrl
            });
            // A blank new shortcut is prefilled from the package's current shortcut.
            if (string.IsNullOrEmpty(form.Model.NewShortcut))
                form.Model.NewShortcut = form.Model.PackageShortcut;
            // Shows the lot of the current package's first item.
            form.Field(m => m.CurrentPackage.Items.FirstOrDefault().LotShortcut).WithLabel("Partia nastawu").ReadOnly().DontSend();
            // Exactly one shortcut field shows: with zero printed labels recorded on the package
            // the new shortcut is editable, otherwise the existing one is read-only; e.g. 0 shows
            // NewShortcut, 3 shows PackageShortcut.
            form.Field(m => m.PackageShortcut).RenderIf(m => m.CurrentPackage.Features[WorkOrderSubLabel.PrintedLabelQtyFDef].GetValue<int>() != 0).ReadOnly().DontSend();
            form.Field(m => m.NewShortcut).RenderIf(m => m.CurrentPackage.Features[WorkOrderSubLabel.PrintedLabelQtyFDef].GetValue<int>() == 0);
            CreateQtyField(form);
            // A quantity of zero or less fails with "Nie podano ilości etykiet".
            form.Field(m => m.LabelQty).WithValidate(m => m.LabelQty <= 0 ?
                new Result().AddError("Nie podano ilości etykiet") :
                new Result()).WithButton("Paleta").WithSubmit();

            return form;
        }

        internal Form<WorkOrderSubLabel> Last(WorkOrderSubLabel model)
        {
            var form = WorkOrder(model);
            form.Info = "Rejestracja";
            // Back goes to the quantity screen for the same order and package.
            form.ReturnUrl = _controller.UrlHelper.Action("SubLotQuantity", "WorkOrderIssue", new
            {
                workOrderId = model.WorkOrderId,
                currentPackageId = model.CurrentPackageId,
                returnUrl = model.ReturnUrl
            });
            // Step 4 is written onto the model itself, so the hidden CurrentStep field and the
            // step-based predicates from WorkOrder see it.
            form.Model.CurrentStep = 4;
            form.NextButton = "Drukuj";
            form.Field(m => m.CurrentPackage.Items.FirstOrDefault().LotShortcut).WithLabel("Partia nastawu").ReadOnly().DontSend();
            // Whichever shortcut applies is shown read-only: the entered new shortcut, else the
            // package's own.
            form.Field(m => m.PackageShortcut).RenderIf(m => string.IsNullOrEmpty(m.NewShortcut)).ReadOnly().DontSend();
            form.Field(m => m.NewShortcut).RenderIf(m => !string.IsNullOrEmpty(m.NewShortcut)).ReadOnly().DontSend();
            CreateQtyField(form);
            // Quantities are only displayed here; printing uses the values entered on the quantity
            // screen.
            form.Field(m => m.LabelQty).ReadOnly();

            return form;
        }
    }
}
