/*
 * Builds UI templates from views saved in the database. A template is all the per-user choices of
 * views sharing one Name, with each container's UiTemplate set to the template. Both the
 * template-name list and each built template are cached. ClearTemplateNamesCache resets only the
 * name list and the UserView cache.
 */
using System.Collections.Generic;
using System.Linq;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Dostawca szablonów z widoków zapisanych w bazie (UserView): szablon to widoki o tej samej nazwie
    /// </summary>
    public class DatabaseTemplateProvider : TemplateProvider
    {
        private string[] _templateNames;

        public DatabaseTemplateProvider() : base(true)
        {
        }

        /// <summary>
        /// Distinct non-null view names, computed once until ClearTemplateNamesCache runs.
        /// </summary>
        public override IEnumerable<string> TemplateNames =>
            _templateNames ?? (_templateNames = UserView.LoadAll().Select(uv => uv.Name).Where(n => n != null).Distinct().ToArray());

        protected internal override UiTemplate GetTemplateInternal(string templateName, Result result)
        {
            UiTemplate template;
            if (_templateCache.TryGetValue(templateName, out template))
                return template;
            template = new UiTemplate {Name = templateName};
            // LoadUserViews returns one view per container name, chosen for the logged-in user, so
            // the cached template reflects whoever was logged in when it was first built.
            foreach (var userView in UserView.LoadUserViews(templateName))
            {
                var container = userView.Container;
                if (container == null)
                    continue;
                // A container that loaded with errors is still added. Its errors go to result only
                // when the caller passed one.
                if (container.LoadResult.Fail)
                    result?.Append(container.LoadResult);
                container.UiTemplate = template;
                template.Containers.Add(container);
            }
            _templateCache[templateName] = template;
            return template;
        }

        public override void ClearTemplateNamesCache()
        {
            _templateNames = null;
            UserView.ClearCache();
        }
    }
}
