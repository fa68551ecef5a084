/*
 * Exercises the Form<T> builder with a sample model, and every action renders the shared
 * "Register" view. Paired GET and POST actions rebuild the same form, so posted values come back
 * through the model binder. The SubList and ItemInput actions form a round trip: the model travels
 * through TempData under "ModelData" between them, and items are added by a prefix-triggered id or
 * by id buttons, or removed by id. Table and Select show a chosen value from InnerList and echo
 * the posted integer back as an error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Logistyka.Web.Controllers;
using Logistyka.Web.ViewModel;
using Worm;
using Worm.Ui.Core;

namespace Logistyka.Web.Controllers {
  public class FormTestController : Controller {
    public ActionResult Index() {
      var form = GetTestForm(null);
      return View("Register", form);
    }

    private static Form<TestModel> GetTestForm(TestModel model) {
      var fakeModel = model ?? new TestModel {String = "Test", DateTime = System.DateTime.Now, Integer = 1010,};
      // The title is raw HTML for a date input named after the DateTime property, and its value is
      // formatted as yyyy-MM-dd.
      var form = new Form<TestModel> {Model = fakeModel, Title = $"<input id=\"{nameof(fakeModel.DateTime)}\" name=\"{nameof(fakeModel.DateTime)}\" type=\"text\" class=\"special font date dateFilter\" value=\"{fakeModel.DateTime:yyyy-MM-dd}\"/>",};
      form.Field(m => m.String).ReadOnly();
      form.Field(m => m.Integer);
      form.Field(m => m.Integer).WithButton("Test");
      form.Field(m => m.DateTime).WithClass("date");
      form.Field(m => m.DateTime).WithClass("datetime");
      form.Field(m => m.InnerList);
      return form;
    }

    [HttpPost]
    public ActionResult Index(TestModel model, string submitBtn) {
      return View("Register", GetTestForm(model));
    }

    private static Form<TestModel> Form(TestModel model) {
      var form = new Form<TestModel> {Model = model ?? new TestModel()};
      form.Field(m => m.List).ReadOnly();
      // A computed field joins List for display, so [1, 2, 3] shows as "1, 2, 3"; DontSend keeps
      // it out of the posted form.
      form.Field(m => String.Join(", ", m.List.Select(x => x.ToString()))).ReadOnly().WithLabel("Liczby")
        .DontSend();
      form.Field(m => m.Integer);
      return form;
    }

    public ActionResult Add() {
      var form = Form(null);
      return View("Register", form);
    }

    [HttpPost]
    public ActionResult Add(TestModel model) {
      var form = Form(model);
      // The read-only List comes back through binding, so each POST appends one value: [1, 2] with
      // Integer 3 becomes [1, 2, 3].
      form.Model.List.Add(model.Integer);
      return View("Register", form);
    }

    private static Form<TestModel> AvalValuesForm() {
      return new Form<TestModel> {
        Model = new TestModel {
          InnerList = new List<Inner> {
            new Inner(1, "Jeden"),
            new Inner(2, "Dwa"),
            new Inner(3, "Trzy"),
            new Inner(4, "Cztery"),
          }
        },
      };
    }

    private static Form<TestModel> TableForm() {
      var form = AvalValuesForm();
      form.Field(m => m.Integer).WithLabel("Liczba").AvailableValues(m => m.InnerList,
        new TableBuilder<Inner>( m => m.Id, new Column<Inner>(m => m.Desc, "Opis")));
      return form;
    }

    public ActionResult Table() {
      return View("Register", TableForm());
    }

    [HttpPost]
    public ActionResult Table(int integer) {
      // The posted value is shown as a model error, which makes the chosen id visible on the page.
      ModelState.AddModelError("error", integer.ToString());
      return View("Register", TableForm());
    }

    private static Form<TestModel> SelectForm() {
      var form = AvalValuesForm();
      form.Field(m => m.Integer).AvailableValues(m => m.InnerList, new SelectBuilder<Inner>(m => m.Id, m => m.Desc));
      return form;
    }

    public ActionResult Select() {
      return View("Register", SelectForm());
    }

    [HttpPost]
    public ActionResult Select(int integer) {
      ModelState.AddModelError("error", integer.ToString());
      return View("Register", SelectForm());
    }

    public ActionResult SubList() {
        TestModel model = TempData["ModelData"] as TestModel;
      return View("Register", SubListForm(model));
    }

    [HttpPost]
    public ActionResult SubList(TestModel model, string lista) {
      if (model.CurrentInnerId.HasValue) {
        // A scanned "SI" prefix fills CurrentInnerId; the new item is named "v" plus the id, for
        // example id 2 gives "v2", with unit "szt".
        model.SubList.Add(new SubItem(model.CurrentInnerId.Value, "v" + model.CurrentInnerId.Value.ToString()) {
          Um = "szt"
        });
          TempData["ModelData"] = model;
        return RedirectToAction("ItemInput");

      }

      if (!String.IsNullOrEmpty(lista)) {
        TempData["ModelData"] = model;
        return RedirectToAction("ItemInput");
      }
      
    return View("Register", SubListForm(model));
    }

    private Form<TestModel> SubListForm(TestModel model = null) {
       var form = new Form<TestModel> {Model = model ?? new TestModel {String = "Test", DateTime = System.DateTime.Now, Integer = 1010, InnerList = new List<Inner> {
        new Inner(1, "v1"), 
        new Inner(2, "v2"), 
        new Inner(3, "v3"),
      }}};
      form.Field(m => m.Integer);
      form.Field(m => m.SubList).PrefixTrigger("SI", m => m.CurrentInnerId);
      return form;
    }

    public ActionResult ItemInput() {
        // An entry without TempData, or with TempData already read, starts from an empty model.
        var form = InputForm((TestModel)TempData["ModelData"] ?? new TestModel());
        return View("Register", form);
    }

    [HttpPost]
    public ActionResult ItemInput(TestModel model, string submitBtn, int? removeId, int? addId) {
      ModelState.Clear();
      if (removeId.HasValue) {
        // Only the first item with the given id is removed.
        model.SubList.Remove(model.SubList.FirstOrDefault(it => it.Id == removeId.Value));
      }
      if (addId.HasValue) {
        model.SubList.Add(new SubItem(addId.Value, "v" + addId.Value.ToString()) {
          Um = "szt"
        });
      }
      switch (submitBtn) {
      case "Zapisz":
        // Clearing CurrentInnerId keeps SubList from adding the same item again when the model
        // returns there.
        model.CurrentInnerId = null;
          TempData["ModelData"] = model;
        return RedirectToAction("SubList");
      default:
        var form = InputForm(model);
        return View("Register", form);
      }
    }

    private Form<TestModel> InputForm(TestModel model) {
      var form = new Form<TestModel> {
          Model = model,
        Title = "<span class=\"special font\">Lista itemów</span>",
      };
      
      // The add field is shown only when every item has a quantity, so it also shows for an empty
      // list; the keyboard is disabled according to the DisableKeyboardInput setting.
      form.Field(m => m.CurrentInnerId).SetName("addId").WithLabel("Dodaj item").AvailableValues(m => m.InnerList, new ListBuilder<Inner>(m => m.Id, true, new Column<Inner>(m => m.Desc, "Opis"))).WithSubmit().PrefixTrigger(Settings.Instance.ScrapPrefix).RenderIf(m => m.SubList.All(sc => sc.Quantity.HasValue)).SetKeyboardDisabled(Settings.Instance.DisableKeyboardInput);
      form.Field(m => m.SubList).WithItems().ReadOnly();
      // Saving is offered only once at least one item exists.
      form.Button("Zapisz", "Zapisz").RenderIf(m => m.SubList.Any());
      return form;
    }
  }

  public class TestModel {
    public string String { get; set; }

    public int Integer { get; set; }
    public DateTime? DateTime { get; set; }
    public int? CurrentInnerId { get; set; }
    public System.Collections.Generic.IEnumerable<Logistyka.Web.ViewModel.ISubItem> AvaliableItems { get; set; }
    public System.Collections.Generic.List<int> List { get; set; } = new System.Collections.Generic.List<int>();
    /// <summary>
    /// Two default entries, so a new model always has something to offer as available values.
    /// </summary>
    public System.Collections.Generic.List<Inner> InnerList { get; set; } =
      new System.Collections.Generic.List<Inner> {new Inner(1, "desc"), new Inner(2, "desc2"),};
    public Logistyka.Web.ViewModel.SubList<Logistyka.Web.ViewModel.SubItem> SubList { get; set; } = new Logistyka.Web.ViewModel.SubList<Logistyka.Web.ViewModel.SubItem>();
  }

  public class Inner {
    public Inner() {
    }

    public Inner(int id, string desc) {
      Id = id;
      Desc = desc;
    }

    public int Id { get; set; }
    public string Desc { get; set; }

    /// <summary>
    /// Id and description joined by a space, for example "1 desc".
    /// </summary>
    public override string ToString() {
      return $"{Id} {Desc}";
    }
  }
}
