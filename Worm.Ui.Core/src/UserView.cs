/*
 * Stores UI containers in the shared template table as Xml-type rows, with each row belonging to
 * everyone, to a role, or to one user. Container is deserialized lazily from Content and the cache
 * is dropped whenever Content changes. Static loaders filter all Xml rows by template name or
 * container name. SelectForUser picks one version per container name: the logged-in user's own
 * version first, then a version for one of the user's roles, then the default. Print containers
 * and script actions are found by scanning the chosen or all views' containers.
 */
using System.Collections.Generic;
using System.Linq;
using Worm.Authentication;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Widok (kontener UI) zapisany w bazie: domyślny, roli albo użytkownika.
    /// Name to nazwa szablonu (obiektu/raportu), ViewName to nazwa kontenera.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name}.{ViewName}")]
    [InvisibleInBusinessObjectList]
    [DbTable(nameof(UserTemplate), "Type IN (0)")]
    public sealed class UserView : UserTemplateBase<UserView>
    {
        private UiContainer _container;

        public UserView()
        {
            Type = TemplateType.Xml;
        }

        /// <summary>
        /// Replaces the template-level id, which TemplateBase computes from Name, so permissions
        /// apply per container name.
        /// </summary>
        public override int PermissionId => UiHelper.GetUniquePermitionId(ViewName);

        /// <summary>
        /// Kontener odczytany z treści widoku
        /// </summary>
        public UiContainer Container
        {
            // A null Content gives null and caches nothing. Otherwise the container is
            // deserialized once, with the template Name passed along.
            get => _container ?? (Content == null ? null : _container = TemplateProvider.DeserializeContainer(Content, Name));
            set => _container = value;
        }

        public TemplateViewType ViewType
        {
            // The order of checks matters: a container that is both a form and a list counts as
            // Form. With no container, the type is Header.
            get
            {
                var container = Container;
                if (container == null) return TemplateViewType.Header;
                if (container.IsForm) return TemplateViewType.Form;
                if (container.IsLookup) return TemplateViewType.Lookup;
                return container.IsList ? TemplateViewType.View : TemplateViewType.Header;
            }
        }

        protected override void ContentChanged()
        {
            // Forces the next Container read to deserialize the new content instead of returning
            // the old object.
            _container = null;
        }

        public static IEnumerable<UserView> LoadAll()
        {
            return LoadAll(TemplateType.Xml);
        }

        /// <summary>
        /// Wszystkie wersje widoku o podanej nazwie kontenera
        /// </summary>
        public static IEnumerable<UserView> LoadAll(string viewName)
        {
            return LoadAll().Where(uv => uv.ViewName == viewName);
        }

        /// <summary>
        /// Widoki domyślne (bez użytkownika i roli)
        /// </summary>
        public static UserView[] LoadDefaultsViews()
        {
            return LoadAll().Where(uv => uv.UserId == null && uv.RoleId == null).ToArray();
        }

        /// <summary>
        /// Widoki szablonu widziane przez zalogowanego użytkownika: dla każdego kontenera
        /// wersja użytkownika, potem roli, a na końcu domyślna
        /// </summary>
        public static IEnumerable<UserView> LoadUserViews(string templateName)
        {
            // Example: container "List" has a default version and a version for role 3. A user in
            // role 3 with no own version gets the role version. Groups where nothing matches are
            // dropped.
            return LoadAll().Where(uv => uv.Name == templateName)
                .GroupBy(uv => uv.ViewName)
                .Select(g => SelectForUser(g))
                .Where(uv => uv != null);
        }

        public static UserView GetUserView(string viewName)
        {
            return SelectForUser(LoadAll(viewName));
        }

        private static UserView SelectForUser(IEnumerable<UserView> views)
        {
            // Materialized once, because the sequence is searched up to three times.
            var all = views.ToArray();
            var user = Session.LoggedUser;
            if (user != null)
            {
                var own = all.FirstOrDefault(uv => uv.UserId == user.Id);
                if (own != null) return own;
                var roleIds = user.Roles.Select(r => r.Id).ToArray();
                // If the user has several roles with versions, the first matching row in load
                // order wins, not any role priority.
                var roleView = all.FirstOrDefault(uv => uv.RoleId.HasValue && roleIds.Contains(uv.RoleId.Value));
                if (roleView != null) return roleView;
            }
            // With no logged-in user, only the default version is eligible. Null means the
            // container has no version this user can see.
            return all.FirstOrDefault(uv => uv.UserId == null && uv.RoleId == null);
        }

        public static UserView GetOrCreate(int? userId = null, int? roleId = null, string viewName = null, string objectName = null)
        {
            // All four keys must match exactly, nulls included, so GetOrCreate() with no arguments
            // looks for a row with no user, role, view name or object name. A created view is not
            // saved here.
            return LoadAll().FirstOrDefault(uv => uv.UserId == userId && uv.RoleId == roleId && uv.ViewName == viewName && uv.Name == objectName)
                   ?? new UserView {UserId = userId, RoleId = roleId, ViewName = viewName, Name = objectName};
        }

        /// <summary>
        /// Kontenery wydruków (typ Print) szablonu obiektu
        /// </summary>
        public static IEnumerable<UiContainer> LoadPrintsContainers(string templateName)
        {
            return LoadUserViews(templateName).Select(uv => uv.Container)
                .Where(c => c != null && c.ContainerType == UiContainerType.Print);
        }

        public static UiContainer GetPrintContainer(string objectType, string reportName)
        {
            // Searches only print containers chosen for the current user, and looks only at
            // UiDbObjectReport items directly in each container.
            return LoadPrintsContainers(objectType)
                .FirstOrDefault(c => c.Items.OfType<UiDbObjectReport>().Any(r => r.Name == reportName));
        }

        /// <summary>
        /// Akcje wszystkich widoków, które uruchamiają skrypt
        /// </summary>
        public static IEnumerable<UiAction> LoadScriptActions()
        {
            // Scans every stored version of every view, not just the current user's. It keeps only
            // UiAction instances with a non-empty ScriptName.
            return LoadAll().Where(uv => uv.Container != null)
                .SelectMany(uv => uv.Container.GetActions())
                .OfType<UiAction>()
                .Where(a => !string.IsNullOrEmpty(a.ScriptName));
        }
    }
}
