/*
 * An abstract source of UiTemplates. It also provides static XML serialization for templates and
 * containers, and building a provider registers it as CurrentProvider. Deserialization failures
 * become error containers or error results instead of exceptions, apart from SerializeContainer.
 * RestoreToFactory saves each container as a UserView, creates menu items for containers marked as
 * menu items, and then clears both caches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Worm.Authentication;
using Worm.Core;

namespace Worm.Ui.Core
{
    public abstract class TemplateProvider
    {
        /// <summary>
        /// Both serializers are built once and shared, since constructing an XmlSerializer is
        /// costly.
        /// </summary>
        public static readonly XmlSerializer TemplateSerializer = new XmlSerializer(typeof(UiTemplate));
        public static readonly XmlSerializer ContainerSerializer = new XmlSerializer(typeof(UiContainer));

        /// <summary>
        /// The most recently constructed provider that was not built with dontInit becomes current.
        /// </summary>
        public static TemplateProvider CurrentProvider = null;

        public abstract IEnumerable<string> TemplateNames { get; }
        protected internal abstract UiTemplate GetTemplateInternal(string templateName, Result result);

        public abstract void ClearTemplateNamesCache();

        protected readonly Dictionary<string, UiTemplate> _templateCache = new Dictionary<string, UiTemplate>();

        /// <summary>
        /// Passing dontInit = true builds a provider that leaves CurrentProvider unchanged.
        /// </summary>
        protected TemplateProvider(bool dontInit = false)
        {
            if (!dontInit)
                CurrentProvider = this;
        }

        /// <summary>
        /// On any failure this returns a template holding one Error container. The container's text
        /// has the message, the inner exception and the stack trace, so callers never get null or
        /// an exception.
        /// </summary>
        public static UiTemplate GetTemplateFromSource(string templateSource)
        {
            try
            {
                using (var ms = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(templateSource)))
                {
                    var template = (UiTemplate)TemplateSerializer.Deserialize(ms);
                    ms.Close();
                    // Each container gets a back-link to its template, which SetObjectType reads
                    // later.
                    foreach (var container in template.Containers)
                        container.UiTemplate = template;
                    return template;
                }
            }
            catch (System.Exception ex)
            {
                var template = new UiTemplate();
                var container = new UiContainer
                {
                    ContainerType = UiContainerType.Error,
                    Text = $"Szablon: {ex.Message}{ex.InnerException}{Environment.NewLine}{ex.StackTrace}",
                    Category = "Błędne"
                };
                template.Containers.Add(container);
                return template;
            }
        }

        /// <summary>
        /// Unlike GetTemplateFromSource, a failure here returns null.
        /// </summary>
        public string GetSourceFromTemplate(UiTemplate template)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    TemplateSerializer.Serialize(ms, template);
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// There is no catch here, so serialization errors reach the caller.
        /// </summary>
        public static byte[] SerializeContainer(UiContainer view)
        {
            byte[] content;
            using (var ms = new System.IO.MemoryStream())
            {
                ContainerSerializer.Serialize(ms, view);
                content = ms.ToArray();
            }
            return content;
        }

        public static UiContainer DeserializeContainer(byte[] content, string objectName)
        {
            UiContainer container;
            try
            {
                using (var ms = new MemoryStream(content))
                {
                    container = (UiContainer)ContainerSerializer.Deserialize(ms);
                    // The caller's objectName replaces any value that was deserialized.
                    container.ObjectName = objectName;
                    if (!container.IsSystem)
                        container.Permission = (container.IsForm) ? int.MinValue : UiHelper.GetUniquePermitionId(container.Name);
                    ms.Close();
                }
            }
            catch (Exception e)
            {
                // On failure, an empty container is returned with the exception recorded in
                // LoadResult.
                var c = new UiContainer();
                c.LoadResult.AddError(e);
                return c;
            }
            // Only direct items get the back-link here; SetContainer handles nested items.
            foreach (var element in container.Items)
                element.Container = container;
            return container;
        }

        public virtual void ClearTemplateCache()
        {
            _templateCache.Clear();
        }

        public void ClearTemplateCache(string templateName)
        {
	        _templateCache.Remove(templateName);
        }

        public static UiTemplate GetErrorTemplate(string templateName, Exception ex)
        {
	        var container = new UiContainer
	        {
		        ContainerType = UiContainerType.Error,
		        Text = templateName + Environment.NewLine + "Błąd: " + ex.Message,
				Category = "Błędne"
	        };
	        return new UiTemplate
	        {
				Containers = { container }
	        };
        }

        /// <summary>
        /// This recurses into nested containers, but passes the outer container down. For example,
        /// an element inside a nested container B inside A ends up with Container set to A, not B.
        /// </summary>
        public static void SetContainer(UiContainer container, IEnumerable<UiElement> items)
        {
            foreach (var element in items)
            {
                ((UiElement)element).Container = container;
                if (element is UiContainer)
                    SetContainer(container, ((UiContainer)element).Items);
            }
        }

        public Result RestoreToFactory(UiTemplate uiTemplate)
        {
            var result = new Result();
            FrameworkFixer.MoveScriptsToDataBase(uiTemplate.ScriptActions, false);
            foreach (var uc in uiTemplate.Containers)
            {
	            string containerCategory = uc.Category;
	            string uiTemplateCategory = uiTemplate.Category;
	            // The container's own category is used first. Otherwise it takes the first segment
	            // of the template category, so "Sales/Orders" gives "Sales"; otherwise null.
	            uc.Category = !string.IsNullOrEmpty(containerCategory) ? containerCategory 
		            : !string.IsNullOrEmpty(uiTemplateCategory) ? uiTemplateCategory.Split('/')[0] 
		            : null;
                string assembly = uiTemplate.Assembly;
                uc.ObjectName = !string.IsNullOrEmpty(uc.ObjectName) ? uc.ObjectName : uiTemplate.Name;
                if (!string.IsNullOrEmpty(assembly))
                    uc.Assembly = assembly;
                // Each per-container restore already clears both caches when it succeeds.
                result.Append(RestoreToFactory(uc));
                // A menu item is created only while the result accumulated so far has succeeded.
                if (result.Succeed && uc.IsMenuItem)
                    NavigationItem.Create(uc, uc.Category);
            }
            // After any failure, the final cache clearing is skipped.
            if (result.Fail)
                return result;
            ClearTemplateNamesCache();
            ClearTemplateCache();
            return result;
        }

        public Result RestoreToFactory(UiContainer uiContainer)
        {
			Result result = SaveView(uiContainer);
            if (result.Fail)
                return result;
            ClearTemplateNamesCache();
            ClearTemplateCache();
            return result;
        }

        public Result SaveView([NotNull]UiContainer container, int? priority = null)
        {

            var uiView = UserView.GetOrCreate(objectName: container.ObjectName, viewName: container.Name);
            uiView.Content = SerializeContainer(container);
            // Without a priority, the view keeps its existing Priority.
            if (priority.HasValue)
                uiView.Priority = priority.Value;
            return uiView.Save();
        }

		protected internal static void SetObjectType([NotNull] UiContainer uiContainer)
		{
			// Without a parent template, a temporary one is used, so the resolved type is kept
			// only on the container.
			var uiTemplate = uiContainer.UiTemplate ?? new UiTemplate {Name = uiContainer.ObjectName};
		    if (uiContainer._objectType == null)
		    {
		        // Reports, and containers with object reports, are left without an object type.
		        if (!uiContainer.IsReport && !uiContainer.HasObjectReports)
		        {
					if (uiTemplate.ObjectType != null)
					{
						uiContainer.ObjectType = uiTemplate.ObjectType;
						return;
					}
					// The container's own name and assembly take precedence over the template's.
					// The resolved type is stored on both, so sibling containers reuse it.
					uiContainer.ObjectType = uiTemplate.ObjectType = UiHelper.ResolveType(uiContainer.ObjectName ?? uiTemplate.Name, uiContainer.Assembly ?? uiTemplate.Assembly);
		        }
            }
		    else
		    {
		        uiTemplate.ObjectType = uiContainer._objectType;
		    }
		}
	}
}
