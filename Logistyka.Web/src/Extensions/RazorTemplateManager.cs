/*
 * Lets RazorEngine compile templates given as strings. Resolve treats a key's name as the template
 * text itself, GetKey builds name-only keys, and AddDynamic throws. Config must run before any
 * rendering, because it replaces the global Engine.Razor service with one that uses this manager
 * and has Debug on.
 */
using System;
using System.IO;
using RazorEngine.Configuration;
using RazorEngine.Templating;

namespace Logistyka.Web.Extensions
{
    public class RazorTemplateManager : ITemplateManager
    {
        public ITemplateSource Resolve(ITemplateKey key)
        {
            return new LoadedTemplateSource(key.Name, null);
        }

        public ITemplateKey GetKey(string name, ResolveType resolveType, ITemplateKey context)
        {
            return new NameOnlyTemplateKey(name, resolveType, context);
        }

        public void AddDynamic(ITemplateKey key, ITemplateSource source)
        {
            throw new NotImplementedException("dynamic templates are not supported!");
        }

        public static void Config()
        {
            RazorEngine.Engine.Razor = RazorEngineService.Create(new TemplateServiceConfiguration()
            {
                Debug = true,
                TemplateManager = new RazorTemplateManager()
            });
        }
    }
}
