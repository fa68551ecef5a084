/*
 * Specializes the base serial → store → order → order-line wizard for digital printing and adds a
 * quantity step that saves the record. SelectOrderLine passes a line on to InputQty only when it
 * has a persisted work order line. The first InputQty form takes paint per piece and quantity.
 * Posting it rebuilds the same form as a read-only summary with a "Zapisz" button, and posting
 * that saves inside a transaction and starts again at SelectSerial.
 */
namespace Logistyka.Web.Controllers
{
    using Hydra.Enova;
    using Logistyka.Web.Extensions;
    using Logistyka.Web.Models;
    using Logistyka.Web.ViewModel;
    using System;
    using System.Linq;
    using System.Web.Mvc;
    using Lorvirix.Manufacture.Business;
    using Worm;
    using Employee = Lorvirix.Manufacture.Business.Employee;

    public sealed class DigitalPrintController : RegisterBaseController<DigitalPrint>
    {
        public override string ControllerName
        {
            get { return "DigitalPrint"; }
        }

        /// <summary>
        /// Each failed check adds its own error rather than stopping at the first, so all missing
        /// setup shows at once on the serial-selection form.
        /// </summary>
        protected override Result PreValidate()
        {
            var result = base.PreValidate();

            var processShortcut = Settings.Instance.DigitalPrintProcessShortcut;

            if (DbObject<Lorvirix.Manufacture.Business.Process>.Get(pr => pr.Shortcut == processShortcut) == null)
            {
                result.AddError("Brak procesu technologicznego o kodzie " + processShortcut + ". (Settings.ini => DigitalPrintProcess)");
            }

            var machine = DeviceConfig.Current.DefaultMachine;

            if (machine == null || machine.IsNew)
            {
                result.AddError($"Nie przypisano domyślnej maszyny dla konfiguracji {DeviceConfig.Current.DefaultMachine}.");
            }

            if (DbObject<EnovaFeatureDef>.Get(efd => efd.ObjectTypeName == EnovaObject<Article>.EnovaObjectName && efd.Shortcut == "Wskaźnik") == null)
            {
                result.AddError("Brak definicji cechy towaru w Enova o nazwie Wskaźnik.");
            }

            return result;
        }

        /// <summary>
        /// A line whose work order line is null or not yet persisted stays on the line list with an
        /// error, because the base method only re-renders that list.
        /// </summary>
        public override ActionResult SelectOrderLine(DigitalPrint model)
        {
            if (model.WorkOrderLine != null && !model.WorkOrderLine.IsNew)
            {
                return RedirectToAction("InputQty", InputQtyRouteValues(model));
            }

            AddError("Pozycja zamówienia nie posiada wygenerowanego zlecenia produkcyjnego");

            return base.SelectOrderLine(model);
        }

        /// <summary>
        /// This is the editable entry form (isSummary false), whose button reads "Dalej".
        /// </summary>
        public ActionResult InputQty(int id, int salesOrderId)
        {
            var model = new DigitalPrint(salesOrderId)
                {
                    SalesOrderLineId = id
                };

            return View("Register", InputQtyForm(model, false));
        }

        [HttpPost]
        public ActionResult InputQty(DigitalPrint model, string submitBtn)
        {
            // The POST always builds the summary form, so a valid "Dalej" post comes back
            // read-only with "Zapisz", and only a "Zapisz" post saves.
            Form<DigitalPrint> form = InputQtyForm(model, true);
            Result result = form.Validate();
            if (result.Succeed && submitBtn == "Zapisz")
            {
                // The save result is appended, so a failed save falls through to AddErrors and
                // shows the summary again instead of redirecting.
                result.Append(HmSystemExtensions.InvokeInTransaction(() =>
                    {
                        Employee user = User.BusEmployee();
                        return model.Save(user);
                    }, true));

                if (result.Succeed)
                {
                    return RedirectToAction("SelectSerial");
                }
            }

            // Warnings do not block saving: "OK" keeps the summary, "Anuluj" returns to the
            // editable form for the same line, and any other button shows the warnings through
            // TempData.
            if (result.Fail)
            {
                AddErrors(result);
            }
            else if (result.Warnings.Any())
            {
                switch (submitBtn)
                {
                    case "OK":
                        break;

                    case "Anuluj":
                        return RedirectToAction("InputQty", InputQtyRouteValues(model));

                    default:
                        TempData["Warn"] = string.Join(", ", result.Warnings);
                        break;
                }
            }
            return View("Register", form);
        }

        private Form<DigitalPrint> InputQtyForm(DigitalPrint model, bool isSummary)
        {
            Form<DigitalPrint> form = GetForm(model);
            // The entry form links back to the order-line list, and the summary links back to the
            // entry form.
            form.ReturnUrl = isSummary ?
                                 UrlHelper.Action("InputQty", "DigitalPrint", InputQtyRouteValues(model)) :
                                 UrlHelper.Action("SelectOrderLine", "DigitalPrint", new { id = model.SalesOrderId });

            form.Field(m => m.SalesOrderLine)
                .WithLabel("Pozycja zamówienia")
                .ReadOnly()
                .DontSend();

            form.Field(m => m.WorkOrderLine)
                .WithLabel("Zlecenie")
                .ReadOnly()
                .DontSend();

            form.Field(m => m.SalesOrderLineId).Hidden();

            form.Field(m => m.Store.Name)
                .WithLabel("Magazyn")
                .ReadOnly()
                .DontSend();

            var paintPerPcsField = form.Field(m => m.PaintPerPcs)
                .WithValidate(m => m.PaintPerPcs > 0 ? new Result() : new Result().AddError("Ilość farby musi być większa od 0"));

            var qtyField = form.Field(m => m.Quantity)
                .WithValidate(ValidateQty);

            if (isSummary)
            {
                paintPerPcsField.ReadOnly();
                qtyField.ReadOnly();
            }

            form.GetNextButton(m => isSummary ? "Zapisz" : "Dalej");

            return form;
        }

        /// <summary>
        /// Zero or less is an error, but more pieces than the order line holds is only a warning;
        /// for example, 120 against a line of 100 warns and can still be saved.
        /// </summary>
        private static Result ValidateQty(DigitalPrint model)
        {
            var result = new Result();

            var pcs = model.Quantity;
            if (pcs > 0)
            {
                var qty = model.SalesOrderLine.Quantity;

                if (pcs > qty)
                {
                    result.AddWarning($"Wprowadzona ilość:{pcs:n0} większa niż na pozycji zamówienia {qty:n0}.");
                }

                return result;
            }

            return result.AddError("Ilość sztuk musi być większa od 0");
        }

        private static object InputQtyRouteValues(DigitalPrint model)
        {
            return new { id = model.SalesOrderLineId, salesOrderId = model.SalesOrderId, storeId = model.StoreId };
        }

        /// <summary>
        /// The base wizard's forms also come through here, so every step shows the default
        /// machine's name in the title, or an empty name when no machine is set.
        /// </summary>
        protected internal override Form<T> GetForm<T>(T model)
        {
            var form = base.GetForm(model);
            form.Title = @"<span class=""subcolor"">Digital Print</span> <span class=""special font"">" + DeviceConfig.Current.DefaultMachine?.Name + "</span>";
            return form;
        }
    }
}
