/*
 * Wraps a UI action definition as an editable object, while the list of actions lives in the
 * owner's Actions collection and not in the database. Construction either creates a new named
 * action of the chosen kind or wraps an existing one, and the forwarding properties read and write
 * the wrapped definition. Save validates, then adds or replaces the owner's entry with the same
 * action name. Delete removes that entry, and Load and Reload do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Worm.Ui.Core
{
  [InvisibleInBusinessObjectList]
  public class MenuBaseAction : DbObject<MenuBaseAction>
  {
    [DbField]
    public ActionType Type { get; set; }

    public UiActionBase ActionBase;

    public readonly IActionOwner Owner;

    public UiDataGrid UiDataGrid { get; set; }

    public bool IsListAction
    {
      get { return Owner is BusinessObject; }
    }

    public MenuBaseAction()
    {
    }

    protected MenuBaseAction(IActionOwner owner)
    {
      Owner = owner;
    }
    /// <summary>
    /// Uit gets a UitAction; every other type gets a UiAction, marked as a script only for Script.
    /// Names come from GetUniqueName with the prefix ACU_ for Uit and AC_ otherwise.
    /// </summary>
    protected MenuBaseAction(IActionOwner owner, ActionType type)
      : this(owner)
    {
      if (type == ActionType.Uit)
        ActionBase =
          new UitAction { Name = "ACU_".GetUniqueName() };
      else
      {
        var action = new UiAction { Name = "AC_".GetUniqueName() };
        if (type == ActionType.Script)
          action.ActionType = UiActionType.Script;
        ActionBase = action;
      }
    }

    protected MenuBaseAction(UiActionBase actionBase, UiDataGrid uiDataGrid, IActionOwner owner)
      : this(owner)
    {
      // Wraps an existing action; the Id is then derived from the grid container's text and the
      // action name, so uiDataGrid must not be null.
      ActionBase = actionBase;
      UiDataGrid = uiDataGrid;
      ((DbObject) this).Id = UiHelper.GetUniqueId("AC_" + UiDataGrid.MainContainer.Text + "_" + actionBase.Name);
    }

    public UiActionBase UiActionBase
    {
      // With no wrapped action, each read returns a new empty instance, so values written through
      // the forwarding properties below are not kept.
      get { return ActionBase ?? new UiActionBase(); }
    }
    public string Text
    {
      get { return UiActionBase.Text; }
      set { UiActionBase.Text = value; }
    }
    public string Description
    {
      get { return UiActionBase.Description; }
      set { UiActionBase.Description = value; }
    }
    public string Icon
    {
      get { return UiActionBase.Icon; }
      set { UiActionBase.Icon = value; }
    }
    public bool IsEnabled
    {
      get { return UiActionBase.IsEnabled; }
      set { UiActionBase.IsEnabled = value; }
    }
    public int Priority
    {
      get { return UiActionBase.Priority; }
      set { UiActionBase.Priority = value; }
    }
    public UiButtonPlace Place
    {
      get { return UiActionBase.Place; }
      set { UiActionBase.Place = value; }
    }
    public string ViewName
    {
      get { return UiDataGrid.MainContainer.Text; }
    }
    public string TypeName
    {
      get { return Type.GetDescription(); }
    }
    public bool AlwaysEditable
    {
      get { return UiActionBase.AlwaysEditable; }
      set { UiActionBase.AlwaysEditable = value; }
    }

    public string PlaceName
    {
      get
      {
        // Place is a flags enum whose ToString lists the set members separated by commas, as in
        // "A, B"; those names are matched to the enum's description keys and the descriptions are
        // joined for display.
        var selected = Place.ToString().Split(',').Select(vl => vl.Trim());
        return string.Join(", ", this.Place.GetType().GetDescriptions().Where(ds => selected.Contains(ds.Key.ToString())).Select(ds => ds.Value));
      }
    }

    protected override void OnBeforeSave(Result result)
    {
      // Both the label and the view are required, and each error is keyed by its property name.
      if (string.IsNullOrEmpty(UiActionBase.Text))
        result.AddError("Text", string.Format(Resource.Strings.FieldIsRequired, "Etykieta"));

      if (UiDataGrid == null)
        result.AddError("UiDataGrid",
          string.Format(Worm.Resource.Strings.FieldIsRequired, "Widok"));
    }

    public override Result Delete()
    {
      if (Owner != null)
      {
        var actions = Owner.Actions;
        actions.Remove(actions.FirstOrDefault(ma => ma.UiActionBase.Name == UiActionBase.Name));
      }

      return new Result();
    }

    public override Result Save()
    {
      var result = new Result();

      OnBeforeSave(result);
      if (result.Fail)
      {
        return result;
      }

      // An entry with the same action name is replaced at its old index, so the order of actions
      // is kept; otherwise this action is appended.
      var actions = Owner.Actions;
      var uiActions = actions.FirstOrDefault(ma => ma.UiActionBase.Name == UiActionBase.Name);
      if (uiActions == null)
        actions.Add(this);
      else
      {
        var index = actions.IndexOf(uiActions);
        actions.Remove(uiActions);
        actions.Insert(index, this);
      }

      return result;
    }

    public override Result Reload(bool bypassCache)
    {
      return new Result();
    }

    public override Result Load(int id, bool bypassCache)
    {
      return new Result();
    }

    public virtual void OnBeforeAdd(UiDataGrid grid) { }

    /// <summary>
    /// Builds an empty action of the requested kind for the owner; an unknown type gives null.
    /// </summary>
    public static MenuBaseAction Create(ActionType type, IActionOwner owner, UiDataGrid grid = null)
    {
      switch (type)
      {
        case ActionType.Control: return new MenuControlAction(owner) { UiDataGrid = grid };
        case ActionType.Object: return new MenuObjectAction(owner) { UiDataGrid = grid };
        case ActionType.Script: return new MenuScriptAction(owner) { UiDataGrid = grid };
        case ActionType.Uit: return new MenuUitAction(owner) { UiDataGrid = grid };
        default: return null;
      }
    }

    public static MenuBaseAction Create(IActionOwner owner, UiDataGrid uiGrid, UiActionBase action)
    {
      if (action is UitAction)
        return new MenuUitAction(uiGrid, (UitAction) action, owner);

      var ac = (UiAction) action;

      // The kind is inferred from the stored action: a script name means Script, otherwise a
      // custom control reference means Control, and otherwise it is Object.
      var type = !string.IsNullOrEmpty(ac.ScriptName)
        ? ActionType.Script
        : (!string.IsNullOrEmpty(ac.UiCustomControlRef) ? ActionType.Control : ActionType.Object);

      switch (type)
      {
        case ActionType.Control: return new MenuControlAction(uiGrid, ac, owner);
        case ActionType.Object: return new MenuObjectAction(uiGrid, ac, owner);
        case ActionType.Script: return new MenuScriptAction(uiGrid, ac, owner);
        default: return null;
      }
    }
  }
}
