/*
 * Runs a four-step wizard that picks a series number, then a store, a sales order and an order
 * line, rendering each step through the "Register" view as a Form for the model type T. Each GET
 * action builds a fresh T from route values. Each POST validates its form and redirects to the
 * next GET, carrying the values chosen so far as route values. Every form's ReturnUrl points to
 * the previous step. Subclasses supply ControllerName for those links, add setup checks through
 * PreValidate and decide what follows the order-line step.
 */
namespace Logistyka.Web.Controllers
{
    using Extensions;
    using Hydra.Enova;
    using Models;
    using System;
    using System.Transactions;
    using System.Web.Mvc;
    using Lorvirix.Manufacture.Business;
    using Lorvirix.Manufacture.Location;
    using ViewModel;
    using Worm;

    public class RegisterBaseController<T> : SessionController 
        where T : RegisterBase, new() 
    {
        public ActionResult SelectSerial()
        {
            return View("Register", SelectSerialForm(new T()));
        }

        /// <summary>
        /// The back links from step two onward use this as the controller name, so a subclass must
        /// return its own route name.
        /// </summary>
        public virtual string ControllerName
        {
            get { return "Base"; }
        }

        [HttpPost]
        public ActionResult SelectSerial(T model)
        {
            // The series number travels to SelectStore as id.
            return ValidateAndRedirect(SelectSerialForm(model), RedirectToAction("SelectStore", new { id = model.Serial }));
        }

        private Form<T> SelectSerialForm(T model)
        {
            var form = GetForm(model);
            form.ReturnUrl = UrlHelper.Action("Index", "Home");

            form.Field(m => m.Serial)
                .WithValidate(Validate<T>(m => m.Serial > 0, "Nie podano numeru w serii"));

            // The setup checks run whenever this form is built, on GET and POST alike, and only
            // failures are reported; warnings in the result are not shown.
            Result preValidation = PreValidate();
            if (preValidation.Fail)
            {
                AddErrors(preValidation);
            }

            return form;
        }

        /// <summary>
        /// This hook lets subclasses check configuration, and the base version always passes.
        /// </summary>
        protected virtual Result PreValidate()
        {
            return new Result();
        }

        /// <summary>
        /// Here id is the series number from the first step.
        /// </summary>
        public ActionResult SelectStore(int id)
        {
            var controller = "Register";

            var model = new T
                {
                    Serial = id
                };

            return View(controller, SelectStoreForm(model));
        }

        [HttpPost]
        public ActionResult SelectStore(T model)
        {
            return ValidateAndRedirect(SelectStoreForm(model), RedirectToAction("SelectOrder", new { id = model.Serial, storeId = model.StoreId }));
        }

        private Form<T> SelectStoreForm(T model)
        {
            var form = GetForm(model);
            form.ReturnUrl = UrlHelper.Action("SelectSerial", ControllerName);

            form.Field(m => m.Serial).ReadOnly();

            // Stores come from Settings.OrderCreatorStores, shown as a code/name table keyed by
            // Id, and leaving none chosen (StoreId 0) fails validation.
            form.Field(m => m.StoreId)
                .WithValidate(Validate<T>(m => m.StoreId > 0, "Nie wybrano magazynu"))
                .AvailableValues(m => Settings.OrderCreatorStores,
                                 new TableBuilder<Hydra.Enova.Store>(s => s.Id, new[]
                                     {
                                         new Column<Hydra.Enova.Store>(s => s.Shortcut, "Kod", "left", ColumnSummary.None, false),
                                         new Column<Hydra.Enova.Store>(s => s.Name, "Nazwa", "left", ColumnSummary.None, false)
                                     }),
                                 null);
            return form;
        }

        public ActionResult SelectOrder(int id, int storeId)
        {
            // Both the series and the store are rebuilt from the route, because the order list
            // below depends on both.
            var controller = "Register";

            var model = new T
                {
                    Serial = id,
                    StoreId = storeId
                };

            return View(controller, SelectOrderForm(model));
        }

        [HttpPost]
        public ActionResult SelectOrder(T model)
        {
            return ValidateAndRedirect(SelectOrderForm(model), RedirectToAction("SelectOrderLine", new { id = model.SalesOrderId }));
        }

        private Form<T> SelectOrderForm(T model)
        {
            var form = GetForm(model);
            form.ReturnUrl = UrlHelper.Action("SelectStore", ControllerName, new { id = model.Serial });

            form.Field(m => m.Serial).ReadOnly();
            // StoreId is hidden so the post rebuilds the store, while Store.Name only displays it.
            form.Field(m => m.StoreId).Hidden();

            form.Field(m => m.Store.Name)
                .WithLabel("Magazyn")
                .ReadOnly();

            form.Field(m => m.SalesOrderId)
                .WithValidate(Validate<T>(m => m.SalesOrderId > 0, "Nie wybrano zamówienia"))
                .AvailableValues(m => m.Store.GetOrders(m.Serial, false),
                                 new TableBuilder<Lorvirix.Manufacture.Business.SalesOrder>(s => s.Id, new[]
                                     {
                                         new Column<Lorvirix.Manufacture.Business.SalesOrder>(s => s.Shortcut, "Zamówienia", "left", ColumnSummary.None, false)
                                     }),
                                 null);
            return form;
        }

        /// <summary>
        /// Here id is the sales order id, and SetOrder fills the model from it; the back link then
        /// uses the Serial and StoreId the model holds afterwards.
        /// </summary>
        public ActionResult SelectOrderLine(int id)
        {
            var model = new T();
            model.SetOrder(id);
            return View("Register", SelectOrderLineForm(model));
        }

        /// <summary>
        /// The base version only re-renders the line list, and overrides move on once a valid line
        /// is chosen.
        /// </summary>
        [HttpPost]
        public virtual ActionResult SelectOrderLine(T model)
        {
            return View("Register", SelectOrderLineForm(model));
        }

        private Form<T> SelectOrderLineForm(T model)
        {
            var form = GetForm(model);
            form.ReturnUrl = UrlHelper.Action("SelectOrder", ControllerName, new { id = model.Serial, storeId = model.StoreId });

            form.Field(m => m.Serial).ReadOnly();
            form.Field(m => m.Store.Name).ReadOnly().WithLabel("Magazyn");
            // SalesOrder is display-only, while SalesOrderId and StoreId stay hidden so a post
            // carries them back and the line list can be rebuilt.
            form.Field(m => m.SalesOrder).ReadOnly().WithLabel("Zamówienie").DontSend();
            form.Field(m => m.SalesOrderId).Hidden();
            form.Field(m => m.StoreId).Hidden();

            form.Field(m => m.SalesOrderLineId)
                .AvailableValues(m => m.SalesOrder.Lines,
                                 new TableBuilder<Lorvirix.Manufacture.Business.SalesOrderLine>(l => l.Id, new[]
                                     {
                                         new Column<Lorvirix.Manufacture.Business.SalesOrderLine>(l => l.OrdinalNo, "Lp.", "", ColumnSummary.None, false),
                                         new Column<Lorvirix.Manufacture.Business.SalesOrderLine>(l => l.Article, "Towar", "", ColumnSummary.None, false),
                                         new Column<Lorvirix.Manufacture.Business.SalesOrderLine>(l => l.GetLDim(false), "Szer", "right", ColumnSummary.None, false),
                                         new Column<Lorvirix.Manufacture.Business.SalesOrderLine>(l => l.GetHDim(false), "Wys", "right", ColumnSummary.None, false),
                                         new Column<Lorvirix.Manufacture.Business.SalesOrderLine>(l => l.GetThickness(), "Gr", "right", ColumnSummary.None, false),
                                         new Column<Lorvirix.Manufacture.Business.SalesOrderLine>(l => l.GetQty(null), "Ilość", "right", ColumnSummary.None, false)
                                     }),
                                 null);
            return form;
        }
    }
}
