/*
 * Wraps UI actions as menu entries of four kinds: control, object, script and UIT. Each subclass
 * fixes its ActionType twice, once through the base constructor and once by assigning Type in its
 * own body. The owner-only constructors pass the kind to the base explicitly. The grid-and-action
 * constructors leave the kind to the body. BusinessObject acts as an action owner for a .NET type.
 * It finds every saved view whose Name equals the type's name, takes the UiDataGrid items of those
 * views' containers, and turns every grid action into a menu action through MenuBaseAction.Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Akcja otwierająca kontrolkę użytkownika
    /// </summary>
    public class MenuControlAction : MenuBaseAction
    {
        public MenuControlAction(IActionOwner owner) : base(owner, ActionType.Control)
        {
            Type = ActionType.Control;
        }

        /// <summary>
        /// This overload takes no ActionType, so the Type assignment below is what marks the action
        /// as a control action.
        /// </summary>
        public MenuControlAction(UiDataGrid uiDataGrid, UiAction action, IActionOwner owner) : base(action, uiDataGrid, owner)
        {
            Type = ActionType.Control;
        }
    }

    /// <summary>
    /// Akcja na obiekcie
    /// </summary>
    public class MenuObjectAction : MenuBaseAction
    {
        public MenuObjectAction(IActionOwner owner) : base(owner, ActionType.Object)
        {
            Type = ActionType.Object;
        }

        public MenuObjectAction(UiDataGrid uiDataGrid, UiAction action, IActionOwner owner) : base(action, uiDataGrid, owner)
        {
            Type = ActionType.Object;
        }
    }

    /// <summary>
    /// Akcja uruchamiająca skrypt
    /// </summary>
    public class MenuScriptAction : MenuBaseAction
    {
        public MenuScriptAction(IActionOwner owner) : base(owner, ActionType.Script)
        {
            Type = ActionType.Script;
        }

        public MenuScriptAction(UiDataGrid uiDataGrid, UiAction action, IActionOwner owner) : base(action, uiDataGrid, owner)
        {
            Type = ActionType.Script;
        }
    }

    /// <summary>
    /// Akcja UIT
    /// </summary>
    public class MenuUitAction : MenuBaseAction
    {
        public MenuUitAction(IActionOwner owner) : base(owner, ActionType.Uit)
        {
            Type = ActionType.Uit;
        }

        /// <summary>
        /// Unlike the other three kinds, this one wraps a UitAction rather than a UiAction.
        /// </summary>
        public MenuUitAction(UiDataGrid uiDataGrid, UitAction action, IActionOwner owner) : base(action, uiDataGrid, owner)
        {
            Type = ActionType.Uit;
        }
    }

    /// <summary>
    /// Obiekt biznesowy (typ) jako właściciel akcji list wszystkich jego widoków
    /// </summary>
    public class BusinessObject : IActionOwner
    {
        private DbSet<MenuBaseAction> _actions;

        public BusinessObject(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        /// <summary>
        /// Recomputed on every read, with no caching. Views without a container are skipped, and
        /// only UiDataGrid items directly in each container's Items are taken.
        /// </summary>
        public IEnumerable<UiDataGrid> UiDataGrids =>
            UserView.LoadAll().Where(uv => uv.Name == Type.Name && uv.Container != null)
                .SelectMany(uv => uv.Container.Items.OfType<UiDataGrid>());

        /// <summary>
        /// Built once on first read and then kept, so views saved later do not show up in this
        /// object's Actions. Each action is created with this object as owner and with the grid it
        /// came from.
        /// </summary>
        public DbSet<MenuBaseAction> Actions =>
            _actions ?? (_actions = new DbSet<MenuBaseAction>(
                UiDataGrids.SelectMany(g => g.Actions.Select(a => MenuBaseAction.Create(this, g, a)))));
    }
}
