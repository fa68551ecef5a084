/*
 * Builds the paint-campaign forms for a session controller and checks the settings those screens
 * need. Each form comes from the controller's GetForm with its module cleared and gets a title
 * holding the current machine name. Each form also carries its field rules and validators. The two
 * quantity forms share SetQtyForm for title, buttons and the read-only to-do field.
 * ValidateSettings collects its problems into one Result instead of stopping at the first.
 */
using Hydra.Enova;
using Logistyka.Web.Controllers;
using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using Logistyka.Web.Models.Campaign;
using Lorvirix.Priroren;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.ViewModel
{
	public class CampaignFrom : FormBase
	{
		public CampaignFrom(SessionController controller) : base(controller) { }

		internal static Result ValidateSettings()
		{
			// Both settings are checked independently, so one Result can carry both errors; a
			// lookup runs only when the setting isn't empty.
			var ret = new Result();

			var feat = Settings.Instance.ArticleGroupFeature;
			if (string.IsNullOrEmpty(feat))
			{
				ret.AddError("Nie wprowadzono nazwy cechy towaru grupującej asortyment (ArticleGroupFeature)");
			}
			else if (EnovaFeatureDef.GetDef(feat, "Towary") == null)
			{
				ret.AddError("Nie znaleziono definicji cechy towaru o nazwie " + feat);
			}

			var paintProcess = Settings.Instance.PaintProcessShortcut;
			if (string.IsNullOrEmpty(paintProcess))
			{
				ret.AddError("Nie wprowadzono kodu procesu malowania priroren w ustawieniach (PaintProcess)");
			}
			else if (Process.Get(pr => pr.Shortcut == paintProcess) == null)
			{
				ret.AddError("Nie znaleziono procesu technologicznego o kodzie " + paintProcess);
			}

			return ret;
		}

		public Form<AddLine> AddLine(AddLine model)
		{
			var form = GetForm(model);
			form.Title = GetTitle("ZLECENIA");
			form.Info = "Skanuj harmonogram";
			form.ReturnUrl = _controller.UrlHelper.Action("Submenu", "Home", new {mod = Modules.Priroren});
			form.PrevButton = "Powrót";
			form.NextButton = "";

			form.Field(m => m.ScheduleId).WithLabel("Harmonogram").WithInfo("Zeskanuj/wprowadź id harmonogramu")
				.PrefixTrigger(Settings.Instance.SchedulePrefix).Hidden();

			// Lines are shown as a selectable table keyed by line id, which counts the lines and
			// sums the quantity and to-do columns; the selection is read from the model each time
			// the lambda is called.
			form.Field(m => m.SelectedPaintLineId).AvailableValues(m => m.AllSortedLines, new TableBuilder<PaintLine>(l => l.Id, new[]
			{
				new Column<PaintLine>(l => l.SalesOrderShortcut, "NrZO(Lp)") {Summary = ColumnSummary.Count},
				new Column<PaintLine>(l => l.HDim, "Szer"),
				new Column<PaintLine>(l => l.LDim, "Dług"),
				new Column<PaintLine>(l => l.Thickness, "Gr"),
				new Column<PaintLine>(l => l.Quantity, "Ilość") {Summary = ColumnSummary.Sum},
				new Column<PaintLine>(l => l.ToDoQty, "Do wyk") {Summary = ColumnSummary.Sum},
				new Column<PaintLine>(l => l.BoxQty, "Skrz"),
				new Column<PaintLine>(l => l.IsDone ? "TAK" : "NIE", "Wykonanie")
			})
			{
				HtmlClass = "smallNorm",
				Title = "Kolejka pozycji",
				SelectedValue = () => model.SelectedPaintLineId
			});

			form.OptionsButton("Usuń zaznaczony", "Usuń");
			form.Button("Dodaj z listy", "Lista");
			return form;
		}

		public Form<SetIssueQty> SetIssueQty(SetIssueQty model)
		{
			// Shared base: a title with the sales and work order numbers and the target quantity,
			// Back/Save buttons and a read-only to-do field.
			var form = SetQtyForm(model);
			form.ReturnUrl = _controller.UrlHelper.Action("Unload", "Campaign");
			form.Info = "Podaj ilość wykonaną";
			form.Field(m => m.ToPaintQty).ReadOnly().DontSend();
			// Validators return null when the value passes; for example taken 0 fails this rule,
			// and taken 10 with done 12 fails the next.
			form.Field(m => m.TakenQty).WithValidate(m => m.TakenQty > 0 ? null : new Result().AddError("Ilość pobrana musi być większa od 0"));
			form.Field(m => m.GodQty).WithValidate(m => m.GodQty <= m.TakenQty ? null : new Result().AddError("Ilość wykonana nie może być większa od ilości pobranej"));
			return form;
		}

		private Form<T> SetQtyForm<T>(T model) where T : CampaignBase
		{
			var form = GetForm(model);
			form.Title = GetTitle("ROZŁADUNEK",
				string.Format("{0} {1} IL:{2}", model.SalesOrderShortcut, model.WorkOrderShortcut,
					model.ToPaintQty));
			form.PrevButton = "Powrót";
			form.NextButton = "Zapisz";
			form.Field(m => m.ToDoQty).ReadOnly().DontSend();
			return form;
		}

		public Form<SetToPaintQty> SetToPaintQty(SetToPaintQty model)
		{
			var form = SetQtyForm(model);
			form.ReturnUrl = _controller.UrlHelper.Action("Submenu", "Home", new { mod = Modules.Priroren });
			form.Info = "Podaj ilość docelową";
			form.Field(m => m.NewToPaintQty).WithValidate(ValidatePaintQty);
			return form;
		}

		private static Result ValidatePaintQty(SetToPaintQty model)
		{
			var ret = new Result();
			// A zero new quantity skips both checks. The first check uses the model's OkQty and
			// the cap check uses the campaign's current line. Example: OkQty 50 with a new
			// quantity of 40 fails the first check. With an order quantity of 100 and
			// overproduction of 10 the cap is 110, so a current-line OkQty of 80 plus 40 = 120
			// fails the second. Overproduction of 0 turns the cap check off.
			var newToPaintQty = model.NewToPaintQty;

			// nowa ilosc zaplanowana nie moze byc mniejsza od ilosci juz zarejestrowanej jako ok
			if (model.OkQty > 0 && newToPaintQty > 0 && newToPaintQty < model.OkQty)
			{
				ret.AddError("Ilość nie może być mniejsza niż ilość zarejestrowanych jako OK");
			}

			var overVal = Settings.Instance.MaxPaintOverproduction;

			// jezeli nowa ilosc przekracza ilosc dopuszczalna (ilosc sprzedawana + nadprodukcja), 
			// to ilosc okreslona jest na stancji max ilosc z aktualnej pozycji (czyli ilosc na zamowieniu + nadprodukcja + zwiekszenie ilosci)
			// inaczej max ilosc malowania z ustawien jest wieksza od obecnej ilosci (NewToPaint + To paint) i wtedy nowa ilosc moze okreslona jako jest

			var maxPaintQty = model.SalesOrderLine.GetQty() + overVal;
			if (newToPaintQty > 0 && overVal > 0 && model.Campaign.CurrentLine.OkQty + newToPaintQty > maxPaintQty)
			{
				ret.AddError("Ilość przekracza maksymalna dozwoloną ilość do zarejestrowania");
			}

			return ret;
		}

		private static string GetTitle(string action, string info = null)
		{
			// The machine name comes from the static CampaignBase.Machine shared by every form,
			// and info is inserted into the markup as given.
			var machine = CampaignBase.Machine.Name;
			var title = action + " <span class=\"special font\">" + machine + "</span>";
			if (!string.IsNullOrEmpty(info))
			{
				title += "<span class=\"subcolor smallNorm\"> " + info + "</span>";
			}
			return title;
		}

		private Form<T> GetForm<T>(T model) where T : class
		{
			var form = _controller.GetForm(model);
			form.Module = "";
			return form;
		}
	}
}
