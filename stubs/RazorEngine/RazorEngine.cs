// Stand-in for the RazorEngine >= 3.5 API (Engine.Razor, RazorEngineService, ITemplateManager,
// ITemplateKey, ITemplateSource, LoadedTemplateSource, NameOnlyTemplateKey, ResolveType,
// TemplateServiceConfiguration.TemplateManager), of which only 3.3.0 is served. Only the members the
// web app calls; the template is resolved through the configured ITemplateManager and rendered by
// the served RazorEngine 3.3.0 (Razor.Parse).
extern alias RazorEngine33;
using System;
using RazorEngine.Configuration;
using RazorEngine.Templating;

namespace RazorEngine
{
    public static class Engine
    {
        private static IRazorEngineService _service;

        public static IRazorEngineService Razor
        {
            get { return _service ?? (_service = RazorEngineService.Create(new TemplateServiceConfiguration())); }
            set { _service = value; }
        }
    }
}

namespace RazorEngine.Configuration
{
    public class TemplateServiceConfiguration
    {
        public bool Debug { get; set; }
        public ITemplateManager TemplateManager { get; set; }
    }
}

namespace RazorEngine.Templating
{
    public enum ResolveType
    {
        Global,
        Include,
        Layout
    }

    public interface ITemplateKey
    {
        string Name { get; }
        ResolveType TemplateType { get; }
        ITemplateKey Context { get; }
    }

    public interface ITemplateSource
    {
        string Template { get; }
        string TemplateFile { get; }
    }

    public interface ITemplateManager
    {
        ITemplateSource Resolve(ITemplateKey key);
        ITemplateKey GetKey(string name, ResolveType resolveType, ITemplateKey context);
        void AddDynamic(ITemplateKey key, ITemplateSource source);
    }

    public class NameOnlyTemplateKey : ITemplateKey
    {
        public NameOnlyTemplateKey(string name, ResolveType resolveType, ITemplateKey context)
        {
            Name = name;
            TemplateType = resolveType;
            Context = context;
        }

        public string Name { get; private set; }
        public ResolveType TemplateType { get; private set; }
        public ITemplateKey Context { get; private set; }
    }

    public class LoadedTemplateSource : ITemplateSource
    {
        public LoadedTemplateSource(string template, string templateFile = null)
        {
            Template = template;
            TemplateFile = templateFile;
        }

        public string Template { get; private set; }
        public string TemplateFile { get; private set; }
    }

    public interface IRazorEngineService
    {
        string RunCompile(ITemplateKey key, Type modelType, object model);
        ITemplateKey GetKey(string name, ResolveType resolveType = ResolveType.Global, ITemplateKey context = null);
    }

    public class RazorEngineService : IRazorEngineService
    {
        private readonly TemplateServiceConfiguration _config;

        private RazorEngineService(TemplateServiceConfiguration config)
        {
            _config = config;
        }

        public static IRazorEngineService Create(TemplateServiceConfiguration config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            return new RazorEngineService(config);
        }

        public ITemplateKey GetKey(string name, ResolveType resolveType = ResolveType.Global, ITemplateKey context = null)
        {
            if (_config.TemplateManager == null)
                throw new InvalidOperationException("No TemplateManager is configured.");
            return _config.TemplateManager.GetKey(name, resolveType, context);
        }

        public string RunCompile(ITemplateKey key, Type modelType, object model)
        {
            if (_config.TemplateManager == null)
                throw new InvalidOperationException("No TemplateManager is configured.");
            var source = _config.TemplateManager.Resolve(key);
            return model == null
                ? RazorEngine33::RazorEngine.Razor.Parse(source.Template)
                : RazorEngine33::RazorEngine.Razor.Parse(source.Template, model);
        }
    }

    public static class RazorEngineServiceExtensions
    {
        public static string RunCompile(this IRazorEngineService service, string name, Type modelType = null, object model = null)
        {
            return service.RunCompile(service.GetKey(name), modelType, model);
        }
    }
}
