/*
 * Models a UI container, such as a form, list, report or menu, that XmlSerializer reads and
 * writes; XmlInclude names the derived types it may contain. It holds child elements, grid row and
 * column definitions, and filters. It resolves the bound object type lazily from ObjectName and
 * Assembly and checks the logged-in user's rights against Permission. The Filters getter and
 * GetActions point filters and grid actions back to this instance, while CopyContainer clones the
 * container and its items with new names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Worm.Authentication;

namespace Worm.Ui.Core
{
    [System.Serializable]
    [XmlInclude(typeof(UiPanel))]
    [XmlInclude(typeof(UiLayoutGroup))]
    [XmlInclude(typeof(UiViewControl))]
    [XmlInclude(typeof(UiControl))]
    [XmlInclude(typeof(UiLayout))]
    public class UiContainer : UiElement
    {
        /// <summary>
        /// These lists are written only when non-empty, through RowDefinitionsSpecified and
        /// ColumnDefinitionsSpecified.
        /// </summary>
        public List<ColumnDefinition> ColumnDefinitions = new List<ColumnDefinition>();
        public List<RowDefinition> RowDefinitions = new List<RowDefinition>();

        public UiContainer()
        {
            Type = UiElementType.Grid;
            HorizontalAlignment = UiHorizontalAlignment.Stretch;
            VerticalAlignment = UiVerticalAlignment.Stretch;
            ShowInNavbar = true;
            AllowPreFilter = true;
            LoadResult = new Result();
            // int.MinValue means no permission is set, and then every CanX property returns true
            // without consulting the session.
            Permission = int.MinValue;
        }

        [XmlIgnore]
        public UiTemplate UiTemplate { get; set; }

        [XmlIgnore]
        public bool IsNotDefault { get; set; }

        [XmlAttribute]
        [Description("Typ kontenera")]
        public UiContainerType ContainerType { get; set; }

        [XmlAttribute]
        [Description("Tekst")]
        public string Text { get; set; }

        [XmlAttribute]
        [Description("Pokaż w panelu nawigacji")]
        public bool ShowInNavbar { get; set; }

        [XmlAttribute]
        [Description("Nazwa widoku nadrzędnego")]
        public string View { get; set; }

        [XmlAttribute]
        [Description("Korzeń menu")]
        public string RootMenu { get; set; }

        [XmlAttribute]
        [Description("Używań prefiltrów")]
        public bool AllowPreFilter { get; set; }

        [XmlAttribute]
        [Description("Kategoria")]
        public string Category { get; set; }

        [XmlAttribute]
        [Description("Nazwa obiektu/raportu")]
        public string ObjectName { get; set; }

        [XmlAttribute]
        [Description("Biblioteka")]
        public string Assembly { get; set; }

        [XmlAttribute]
        [Description("Statyczna właściwość źródła danych")]
        public string ItemsSource { get; set; }
        /// <summary>
        /// Cache for ObjectType. It is internal, so code in the same assembly can read or set it
        /// without triggering resolution.
        /// </summary>
        internal Type _objectType;

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Wewnętrzny?")]
        public bool IsInternal { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Systemowy?")]
        public bool IsSystem { get; set; }

        [XmlAttribute]
        [DefaultValue(int.MinValue)]
        [Description("Identyfikator uprawnienia")]
        public int Permission { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Nie zamykaj okna na Esc")]
        public bool DoNotCloseOnEsc { get; set; }

        private List<UiFilter> _filters;

        [XmlIgnore]
        public Result LoadResult { get; set; }

        [XmlIgnore]
        public Type ObjectType
        {
            // The type is resolved from ObjectName and Assembly on first read and then cached. A
            // null result is not cached, so later reads try again.
            get { return _objectType ?? (_objectType = UiHelper.ResolveType(ObjectName, Assembly)); }
            set
            {
                // Setting null clears the cache without touching ObjectName or Assembly, so the
                // next read resolves from them.
                _objectType = value;
                if (_objectType == null) return;
                // Names are filled only when empty, so an explicit ObjectName or Assembly is kept.
                // For example, a type assigned to a container with blank names sets ObjectName to
                // the type's Name and Assembly to its assembly's simple name.
                if (String.IsNullOrEmpty(ObjectName))
                {
                    ObjectName = _objectType.Name;
                }
                if (String.IsNullOrEmpty(Assembly))
                {
                    Assembly = _objectType.Assembly.GetName().Name;
                }
            }
        }

        [XmlIgnore]
        public virtual bool CanCreate
        {
            // Any Permission other than int.MinValue goes through HasAccess with the matching
            // right; the same rule holds for read, update and delete.
            get { return Permission == Int32.MinValue || HasAccess(AccessRights.Create); }
        }

        [XmlIgnore]
        public virtual bool CanRead
        {
            get { return Permission == Int32.MinValue || HasAccess(AccessRights.Read); }
        }

        [XmlIgnore]
        public virtual bool CanUpdate
        {
            get { return Permission == Int32.MinValue || HasAccess(AccessRights.Update); }
        }

        [XmlIgnore]
        public virtual bool CanDelete
        {
            get { return Permission == Int32.MinValue || HasAccess(AccessRights.Delete); }
        }

        public List<UiFilter> Filters
        {
            get
            {
                // Every read points each filter back to this container, so filters set through the
                // setter or by deserialization get their Container before use.
                _filters = _filters ?? (_filters = new List<UiFilter>());
                foreach (var filter in _filters)
                {
                    filter.Container = this;
                }
                return _filters;
            }
            set { _filters = value; }
        }

        private List<UiElement> _items;
        public List<UiElement> Items
        {
            // The list is created on first read, so callers never get null.
            get { return _items ?? (_items = new List<UiElement>()); }
            set { _items = value; }
        }

        public bool IsForm
        {
            get { return IsMainForm || IsPreview; }
        }

        public bool IsMainForm
        {
            get { return ContainerType == UiContainerType.Form; }
        }

        public bool IsPreview
        {
            get { return ContainerType == UiContainerType.PreviewForm; }
        }

        public bool IsList
        {
            get { return ContainerType == UiContainerType.List; }
        }

        public bool IsLookup
        {
            get { return ContainerType == UiContainerType.Lookup; }
        }

        public bool IsReport
        {
            get { return ContainerType == UiContainerType.Report || ContainerType == UiContainerType.Print; }
        }

        public bool IsMenu
        {
            get { return ContainerType == UiContainerType.Menu; }
        }

        public bool IsCustom
        {
            get { return ContainerType == UiContainerType.Custom; }
        }

        public bool IsPivot
        {
            get { return ContainerType == UiContainerType.Pivot; }
        }

        public bool IsMenuItem
        {
            get
            {
                // For example, a Report holding a DbObjectReport item has HasObjectReports true
                // and is not a menu item, while the same report without one and with ShowInNavbar
                // true is. Forms, lookups and menus never qualify.
                return ShowInNavbar && ((IsReport || IsPivot || IsList || IsCustom) && !HasObjectReports);
            }
        }

        [XmlIgnore]
        public bool HasObjectReports
        {
            get
            {
                // Only direct items are checked, not items inside panels.
                return IsReport && Items.Any(it => it.Type == UiElementType.DbObjectReport);
            }
        }

        [XmlIgnore]
        public bool RowDefinitionsSpecified
        {
            // These XxxSpecified flags tell XmlSerializer to skip empty lists. FiltersSpecified
            // goes through the Filters getter, which also creates the list and sets each filter's
            // Container.
            get { return RowDefinitions.Any(); }
        }

        [XmlIgnore]
        public bool ColumnDefinitionsSpecified
        {
            get { return ColumnDefinitions.Any(); }
        }

        [XmlIgnore]
        public bool FiltersSpecified
        {
            get { return Filters.Any(); }
        }

        public Result GetResult()
        {
            var result = new Result();

            // Only an Error container yields a failure, with Text as the message; every other type
            // returns an empty Result.
            if (ContainerType == UiContainerType.Error)
            {
                result.AddError(Text);
            }

            return result;
        }

        public T GetElement<T>(string name) where T : UiElement
        {
            // Searches top-level items only and returns the first of type T with that name, or
            // null.
            return Items.OfType<T>().FirstOrDefault(it => it.Name == name);
        }

        public UiPanel GetElementPanel(UiElement element)
        {
            // Returns the first top-level panel that directly holds the element, compared by
            // reference, or null.
            return Items.OfType<UiPanel>().FirstOrDefault(panel => panel.Items.Any(p => p == element));
        }

        public UiElement FindElement(string name)
        {
            // Each top-level item is checked before its panel's children, and only one level of
            // panels is searched, so elements in deeper nested panels are not found.
            foreach (var item in Items)
            {
                if (item.Name == name)
                    return item;

                if (item is UiPanel panel)
                    foreach (var element in panel.Items.Where(element => element.Name == name))
                        return element;
            }
            return null;
        }

        public UiContainer CopyContainer()
        {
            var copy = (UiContainer)Clone();
            copy.Text = "Kopia " + copy.Text;
            copy.Name = StringExtension.GetUniqueName("NAME");
            copy.ObjectName = ObjectName;
            // The loop runs over a snapshot because it edits Items. Each original is removed and
            // its clone appended, so the clones end in the original order: items A, B become B, A'
            // after the first pass and A', B' after the second.
            foreach (var item in copy.Items.ToArray())
            {
                // Each clone gets a new unique name and is reparented to the copy.
                var element = (UiElement)item.Clone();
                element.Name = StringExtension.GetUniqueName("NAME");
                element.Container = copy;
                copy.Items.Remove(item);
                copy.Items.Add(element);
            }
            return copy;
        }

        private bool HasAccess(AccessRights accessRights)
        {
            // Ordinary containers are checked with HasTemplateAccess, and internal or system ones
            // with HasAccess, both on the session's logged-in user.
            return (!IsInternal && !IsSystem)
                        ? Session.LoggedUser.HasTemplateAccess(Permission, accessRights)
                        : Session.LoggedUser.HasAccess(Permission, accessRights);
        }

        internal IEnumerable<UiAction> GetActions()
        {
            return GetActions(Items);
        }

        /// <summary>
        /// This is a lazy iterator, so Container is assigned only as items are enumerated. Grid
        /// actions and a grid's double-click action are reparented to this container even inside
        /// nested panels, because the recursion runs on the same instance. Plain UiAction items are
        /// yielded unchanged.
        /// </summary>
        private IEnumerable<UiAction> GetActions(IEnumerable<UiElement> uiElements)
        {
            foreach (var item in uiElements)
            {
                switch (item)
                {
                    case UiAction action:
                        yield return action;
                        break;
                    case UiDataGrid dataGrid:
                        foreach (var action in dataGrid.Actions)
                        {
                            action.Container = this;
                            yield return action;
                        }

                        if (dataGrid.DoubleClickAction != null)
                        {
                            var action = dataGrid.DoubleClickAction;
                            action.Container = this;
                            yield return action;
                        }
                        break;
                    case UiPanel panel:
                        // Recursion reaches panels nested at any depth.
                        foreach (var element in GetActions(panel.Items))
                        {
                            yield return element;
                        }
                        break;
                }
            }
        }
    }
}
