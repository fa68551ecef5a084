/*
 * Represents a menu entry stored in the shared UserTemplate table and restricted by the
 * attribute's Type filter. Each entry ties a NavigationGroup, found through ParentId, to a
 * UserView, found through ViewName. Create registers a UI container as a menu entry. It ensures
 * the group exists, saves the serialized view only if the view is new, finds or builds the item
 * and attaches it to the group before saving the group. Save runs any registered custom actions
 * before the base save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Worm.Settings;

namespace Worm.Ui.Core
{
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    [InvisibleInBusinessObjectList]
    [DbTable(nameof(UserTemplate), "Type IN (4)")]
    public sealed class NavigationItem : UserTemplateBase<NavigationItem>, INavigationItem
    {
        /// <summary>
        /// ContentText is set to an empty string, so the Content getter returns an empty array
        /// rather than null, and UserTemplateBase.OnBeforeSave does not reject a new item.
        /// </summary>
        public NavigationItem()
        {
            Type = TemplateType.MenuItem;
            ContentText = "";
        }

        /// <summary>
        /// The permission is derived from ViewName alone, so every item pointing at the same view
        /// shares one permission id.
        /// </summary>
        public override int PermissionId => UiHelper.GetUniquePermitionId(ViewName);

        public string TemplateName { get => UserView.Name; }

        private NavigationGroup _group;
        private UserView _userView;
        public NavigationGroup Group
        {
            // The group is loaded once from ParentId and then cached. Assigning ParentId directly
            // afterwards does not refresh it; only the Group setter keeps both in step.
            get => _group ?? (_group = DbObject<NavigationGroup>.Get(ParentId));
            set
            {
                _group = value;
                // Clearing the group stores DbObject.NullId rather than null in ParentId.
                ParentId = _group != null ? _group.Id : DbObject.NullId;
            }
        }

        public UserView UserView
        {
            get
            {
                if (_userView != null)
                    return _userView;
                // When no view exists for ViewName, an unsaved empty UserView is used, so this
                // getter does not return null.
                _userView = UserView.GetUserView(ViewName) ?? new UserView();
                var container = _userView.Container;
                // This applies the same permission rule as DeserializeContainer: non-system forms
                // get int.MinValue, and other non-system containers get an id derived from the
                // container name. It runs only on the first access, because the view is cached
                // afterwards.
                if (!container.IsSystem)
                    container.Permission = (container.IsForm) ? int.MinValue : UiHelper.GetUniquePermitionId(container.Name);
                if (Group != null)
                    container.Category = Group.Name;
                return _userView;
            }
            set => _userView = value;
        }

        public IEnumerable<UserView> UserViews
        {
            get
            {
                if (string.IsNullOrEmpty(ViewName))
                    return Enumerable.Empty<UserView>();
                // Every view is loaded, then filtered in memory by ViewName.
                return UserView.LoadAll().Where(uv => uv.ViewName == ViewName);
            }
        }

        public static NavigationItem GetOrCreate(UiContainer container)
        {
            string name = container.Text;
            string view = container.Name;
            // The match needs both the container text, used as Name, and the container name, used
            // as ViewName. A newly built item is not saved here.
            return Get(ni => ni.Name == name && ni.ViewName == view) ?? new NavigationItem {Name = name, ViewName = view};
        }

        public static IEnumerable<NavigationItem> LoadAll(int parentId)
        {
            return LoadAll().Where(ni => ni.ParentId == parentId);
        }

        public static IEnumerable<NavigationItem> LoadAllFavorities(int userId)
        {
            return LoadAll().Where(ni => ni.UserId == userId);
        }

        /// <summary>
        /// This goes through UserTemplateBase's static cache, so the filters in the two overloads
        /// above run over the cached array.
        /// </summary>
        static IEnumerable<NavigationItem> LoadAll() => LoadAll(TemplateType.MenuItem);

        /// <summary>
        /// Actions are only ever added and never removed, so each one runs again on every later
        /// Save.
        /// </summary>
        private readonly List<System.Action> _saveCustomActions = new List<System.Action>();

        public void SetName(string newName)
        {
            Name = newName;
            // The save result is discarded, so a failed rename is not reported to the caller.
            Save();
        }

        public void SetSaveCustomAction(System.Action action)
        {
            _saveCustomActions.Add(action);
        }

        public override Result Save()
        {
            // The actions run before base validation, so they can still change the object that
            // gets saved. An exception thrown by any action stops the save.
            _saveCustomActions?.ForEach(ca => ca());
            return base.Save();
        }

        public static NavigationItem Create(UiContainer container, string groupName)
        {
            var uiGroup = NavigationGroup.GetOrCreate(groupName);
            var uiView = UserView.GetOrCreate(viewName: container.Name, objectName: container.ObjectName);
            // Content is written only for a newly created view, so an existing view keeps its
            // stored layout.
            if (uiView.IsNew)
            {
                container.ObjectName = container.ObjectName;
                uiView.Content = TemplateProvider.SerializeContainer(container);
                uiView.Save();
            }
            var uiItem = GetOrCreate(container);
            // The Contains check keeps the item from being added twice, but the group is saved
            // either way.
            if (!uiGroup.Children.Contains(uiItem))
                uiGroup.Children.Add(uiItem);
            uiGroup.Save();
            return uiItem;
        }
    }
}
