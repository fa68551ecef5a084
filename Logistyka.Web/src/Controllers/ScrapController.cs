/*
 * Registers usable scrap against a sales order line in two passes over the same form. Choosing an
 * order line goes to InputSize only if the model offers articles. The first post validates the
 * dimensions and shows a read-only summary. The second post, sent with "Zapisz", generates and
 * prints the document inside a transaction. InputSizeForm builds both passes, switching on
 * isSummary.
 */
namespace Logistyka.Web.Controllers
{
    using System.Linq;
    using System.Web.Mvc;
    using Hydra.Enova;
    using Logistyka.Web.Extensions;
    using Logistyka.Web.Models;
    using Logistyka.Web.ViewModel;
    using Worm;

    public sealed class ScrapController : RegisterBaseController<Scrap>
    {
        public override string ControllerName => "Scrap";

        public override ActionResult SelectOrderLine(Scrap model)
        {
            // Without available articles there is nothing to register, so the order-line selection
            // is shown again with an error.
            if (model.AvailableArticleIds.Any())
            {
                return RedirectToAction(nameof(this.InputSize), InputSizeRouteValues(model));
            }

            AddError("Brak dokumentu RW");
            return base.SelectOrderLine(model);
        }

        public ActionResult InputSize(int id, int salesOrderId)
        {
            var model = new Scrap(salesOrderId) { SalesOrderLineId = id };
            // The first available article is preselected so that a single-article case needs no
            // choice.
            model.CurrentArticleId = model.AvailableArticleIds.First();
            return this.View("Register", InputSizeForm(model, false));
        }

        [HttpPost]
        public ActionResult InputSize(Scrap model, string submitBtn)
        {
            var form = InputSizeForm(model, true);
            var r = form.Validate();
            // A valid post with any other button, such as "Dalej", falls through and re-renders
            // the form as a summary, so nothing is saved until "Zapisz".
            if (r.Succeed && submitBtn == "Zapisz")
            {
                r.Append(HmSystemExtensions.InvokeInTransaction(model.GenerateAndPrintDocument, true));
                if (r.Succeed)
                {
                    return RedirectToAction("SelectSerial");
                }
            }

            AddErrors(r);
            return this.View("Register", form);
        }

        private Form<Scrap> InputSizeForm(Scrap model, bool isSummary)
        {
            Form<Scrap> f = this.GetForm(model);
            // The back link from the summary returns to dimension input; from input it returns to
            // order-line selection for the same sales order.
            f.ReturnUrl = isSummary
                ? UrlHelper.Action(nameof(this.InputSize), ControllerName, InputSizeRouteValues(model))
                : UrlHelper.Action(nameof(this.SelectOrderLine), ControllerName, new {model.SalesOrderId});
            f.Field(m => m.SalesOrderLine).ReadOnly().DontSend();
            f.Field(m => m.SalesOrderLineId).Hidden();

            f.Field(m => m.Store.Name).WithLabel("Magazyn").ReadOnly().DontSend();

            // A drop-down is offered only when there is more than one article; with exactly one,
            // the article is shown read-only and its id travels as a hidden field.
            f.Field(m => m.CurrentArticleId)
                .AvailableValues(m => m.AvailableArticles, new SelectBuilder<Article>(a => a.Id, a => a.Shortcut))
                .RenderIf(m => m.AvailableArticleIds.Count() > 1);

            f.Field(m => m.AvailableArticles.First()).RenderIf(m => m.AvailableArticleIds.Count() == 1).ReadOnly()
                .WithLabel("Kartoteka").DontSend();
            f.Field(m => m.AvailableArticleIds).Hidden();
            f.Field(m => m.CurrentArticleId).RenderIf(m => m.AvailableArticleIds.Count() == 1).Hidden();

            // One validator on Height checks both dimensions; for example, Height 5 with Width 0
            // fails with the dimensions error.
            var height = f.Field(m => m.Height)
                .WithValidate(m => m.Height > 0 && m.Width > 0
                    ? new Result()
                    : new Result().AddError("Wymiary muszą być większe od 0"));
            var width = f.Field(m => m.Width);
            if (isSummary)
            {
                height.ReadOnly();
                width.ReadOnly();
            }

            f.GetNextButton(m => isSummary ? "Zapisz" : "Dalej");

            return f;
        }

        /// <summary>
        /// Both the redirect and the summary's back link use these route values, so the order line,
        /// sales order and store survive each round trip.
        /// </summary>
        private static object InputSizeRouteValues(Scrap model)
        {
            return new
            {
                id = model.SalesOrderLineId,
                salesOrderId = model.SalesOrderId,
                storeId = model.StoreId
            };
        }

        protected internal override Form<T> GetForm<T>(T model)
        {
            Form<T> f = base.GetForm(model);
            // The base form's title is replaced for every form of this controller.
            f.Title = $"<span class=\"subcolor\">{"odpadu użytkowgo"}</span>";

            return f;
        }
    }
}
