// Stand-in for the RazorEngine >= 3.5 API (Engine.Razor, RazorEngineService, ITemplateManager,
// ITemplateKey, ITemplateSource, LoadedTemplateSource, NameOnlyTemplateKey, ResolveType,
// TemplateServiceConfiguration.TemplateManager), of which only 3.3.0 is served. Only the members the
// web app calls; the template is resolved through the configured ITemplateManager and rendered by
// the served RazorEngine 3.3.0 (its TemplateService), whose compiler service leaves out of the
// references the loaded assemblies that define a type of mscorlib again (System.Memory's Span ...).
extern alias RazorEngine33;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>
        /// Kept but never read in this stub; in RazorEngine this setting makes templates compile
        /// with debugging information.
        /// </summary>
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
        private readonly RazorEngine33::RazorEngine.Templating.TemplateService _templates;

        private RazorEngineService(TemplateServiceConfiguration config)
        {
            _config = config;
            _templates = new RazorEngine33::RazorEngine.Templating.TemplateService(
                new RazorEngine33::RazorEngine.Configuration.TemplateServiceConfiguration { CompilerServiceFactory = new CompilerServiceFactory() });
        }

        public static IRazorEngineService Create(TemplateServiceConfiguration config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            return new RazorEngineService(config);
        }

        public ITemplateKey GetKey(string name, ResolveType resolveType = ResolveType.Global, ITemplateKey context = null)
        {
            // With no manager set, this stub throws; RazorEngine's own configuration supplies a
            // default template manager.
            if (_config.TemplateManager == null)
                throw new InvalidOperationException("No TemplateManager is configured.");
            return _config.TemplateManager.GetKey(name, resolveType, context);
        }

        public string RunCompile(ITemplateKey key, Type modelType, object model)
        {
            if (_config.TemplateManager == null)
                throw new InvalidOperationException("No TemplateManager is configured.");
            var source = _config.TemplateManager.Resolve(key);
            // The modelType argument is ignored here, whereas RazorEngine compiles the template
            // against that model type, or as dynamic when it is null.
            return _templates.Parse(source.Template, model, null, null);
        }
    }

    internal class CompilerServiceFactory : RazorEngine33::RazorEngine.Compilation.ICompilerServiceFactory
    {
        public RazorEngine33::RazorEngine.Compilation.ICompilerService CreateCompilerService(RazorEngine33::RazorEngine.Language language)
        {
            return new CompilerService();
        }
    }

    /// <summary>
    /// The C# compiler service as RazorEngine 3.3.0's CSharpDirectCompilerService makes it, over a C# provider
    /// that drops the clashing references.
    /// </summary>
    internal class CompilerService : RazorEngine33::RazorEngine.Compilation.DirectCompilerServiceBase
    {
        public CompilerService()
            : base(new RazorEngine33::RazorEngine.Compilation.CSharp.CSharpRazorCodeLanguage(true), new CodeProvider(), null)
        {
        }

        public override IEnumerable<string> IncludeAssemblies()
        {
            return new[] { typeof(Microsoft.CSharp.RuntimeBinder.Binder).Assembly.Location };
        }
    }

    internal class CodeProvider : Microsoft.CSharp.CSharpCodeProvider
    {
        private static readonly ConcurrentDictionary<string, bool> _clashing = new ConcurrentDictionary<string, bool>();

        public override CompilerResults CompileAssemblyFromDom(CompilerParameters options, params CodeCompileUnit[] compilationUnits)
        {
            foreach (var path in options.ReferencedAssemblies.Cast<string>().Where(p => _clashing.GetOrAdd(p, Clashes)).ToList())
                options.ReferencedAssemblies.Remove(path);
            return base.CompileAssemblyFromDom(options, compilationUnits);
        }

        /// <summary>Whether the loaded assembly of the path defines a public type that mscorlib defines.</summary>
        private static bool Clashes(string path)
        {
            var mscorlib = typeof(object).Assembly;
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.Location == path);
            try
            {
                return assembly != null && assembly != mscorlib && assembly.GetExportedTypes().Any(t => mscorlib.GetType(t.FullName) != null);
            }
            catch (Exception)
            {
                return false;
            }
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
