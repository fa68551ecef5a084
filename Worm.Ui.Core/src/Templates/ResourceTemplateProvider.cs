/*
 * Loads UI templates from XML files embedded in assemblies under the Resources and Templates
 * folders, and builds user views from their containers. Resource items are enumerated once and
 * cached as name and stream pairs. Templates and UserViews are each built on first access from the
 * level before them, and later calls reuse the same arrays. Template text is read by rewinding the
 * cached stream and decoding it as UTF-8, then parsed by the base class's GetTemplateFromSource.
 * The static Instance holds the last constructed provider.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Worm;
using Worm.Ui.Core.Templates;

namespace Worm.Ui.Core.Templates
{
    /// <summary>
    /// Провайдер шаблонов из встроенных ресурсов
    /// </summary>
    public class ResourceTemplateProvider : TemplateProvider
    {
        private readonly AssemblyResource[] _assemblyResources;
        private UiTemplate[] _templates;
        private UserView[] _userViews;
        private IEnumerable<ResourceSetItem> _resourceSet;

        /// <summary>
        /// Папки с шаблонами в встроенных ресурсах
        /// </summary>
        private readonly string[] templateFolders = new[] { "Resources", "Templates" };

        public ResourceTemplateProvider(AssemblyResource[] assemblyResources) : base(false)
        {
            _assemblyResources = assemblyResources;
            // Each construction replaces Instance, so it points to the most recently created
            // provider.
            Instance = this;
        }

        public static ResourceTemplateProvider Instance { get; set; }

        public override IEnumerable<string> TemplateNames
        {
            get { return ResourceSet.Select(rs => rs.ResourceName); }
        }

        /// <summary>
        /// Шаблоны представления
        /// </summary>
        public UiTemplate[] Templates
        {
            get
            {
                // Built once and never reset by this class; the empty ClearTemplateNamesCache
                // leaves it in place.
                return _templates ??
                       (_templates = TemplateNames.Select(tm => GetTemplateInternal(tm, null)).ToArray());
            }
        }

        public UserView[] UserViews
        {
            get
            {
                // Creates one user view for each container of every template. Creating the views
                // also marks each container as internal and copies the template's name, assembly
                // and system flag into it.
                return _userViews ?? (_userViews = Templates.SelectMany(t => t.Containers.Select(c => CreateUserView(c, t))).ToArray());
            }
        }

        private IEnumerable<ResourceSetItem> ResourceSet
        {
            // ToArray materialises the query once, so GetStream runs only on the first access.
            get { return _resourceSet ?? (_resourceSet = LoadResourceItems().ToArray()); }
        }

        private IEnumerable<ResourceSetItem> LoadResourceItems()
        {
            return _assemblyResources.SelectMany(assRes => templateFolders.SelectMany(f => ResourceSetItems(assRes, f)));
        }

        private static IEnumerable<ResourceSetItem> ResourceSetItems(AssemblyResource assRes, string folder)
        {
            var resManifestNames = assRes.LoadResourcesNames(extension: "xml", folder: folder);
            foreach (var resManifestName in resManifestNames)
            {
                // Names from LoadResourcesNames are relative to the folder, so the folder is
                // prefixed with "/" to open the stream.
                var stream = assRes.GetStream(folder + "/" + resManifestName);
                yield return new ResourceSetItem(GetTemplateName(resManifestName), stream);
            }
        }

        private static string GetTemplateName(string resName)
        {
            // Keeps the last dot-separated segment of the file name without its extension:
            // "Worm.Views.Orders.xml" gives "Worm.Views.Orders", then "Orders".
            return Path.GetFileNameWithoutExtension(resName).Split('.').LastOrDefault();
        }

        private static UserView CreateUserView(UiContainer c, UiTemplate t)
        {
            var userView = new UserView
                           {
                               ViewName = c.Name,
                               Name = t.Name
                           };
            userView.Id = UiHelper.GetUniqueId(t.Name + c.Name);
            c.IsInternal = true;
            c.ObjectName = t.Name;
            c.Assembly = t.Assembly;
            c.IsSystem = t.IsSystem;
            userView.Container = c;
            return userView;
        }

        public string GetTemplateFromResource(string templateName)
        {
            var resource = ResourceSet.FirstOrDefault(rs => rs.ResourceName == templateName);
            // An unknown name yields an empty string, not null. If two assemblies or folders
            // produce the same name, the first one found wins.
            if (resource == null)
                return "";

            var stream = resource.Resource;
            // The same cached stream is read on every request. Without this rewind, a second read
            // would start at the end and copy nothing.
            stream.Position = 0;
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        protected internal override UiTemplate GetTemplateInternal(string templateName, Result result)
        {
            var template = GetTemplateFromSource(GetTemplateFromResource(templateName));
            // The requested name replaces whatever name the parsed XML carried.
            template.Name = templateName;
            return template;
        }

        /// <summary>
        /// Empty, so the cached resource names remain for the provider's lifetime.
        /// </summary>
        public override void ClearTemplateNamesCache()
        {
        }
    }

    public class ResourceSetItem
    {
        public ResourceSetItem(string resourceName, Stream resource)
        {
            ResourceName = resourceName;
            this.Resource = resource;
        }

        public string ResourceName { get; set; }
        public Stream Resource { get; set; }
    }
}
