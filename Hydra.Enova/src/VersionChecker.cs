/*
 * Finds installed enova versions by folder name and checks whether a company database suits the
 * program version. EnovaDllPath may be given with a {version} placeholder, which is replaced by
 * the folder holding the highest parsable version. CheckDbState loads the enova assemblies into a
 * separate AppDomain, where a Proxy sets the path, resolves assemblies from EnovaDllPath, runs the
 * Soneta.Start loader and reads the database VersionState by reflection; the domain is then
 * unloaded. Any state other than Ok becomes an error message in the returned Result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using Soneta.Business;
using Worm;

namespace Hydra.Enova
{
    public static class VersionChecker
    {
        internal const string VersionMark = "{version}";

        static string _enovaDllPath;
        public static string EnovaDllPath
        {
            get => _enovaDllPath;
            // A template for which no version folder is found leaves the previous path unchanged;
            // any other value, null included, is stored as given.
            set
            {
                if (value != null && value.Contains(VersionMark))
                {
                    var result = GetNewestVersion(value);
                    if (result != null)
                    {
                        _enovaDllPath = result.Item1;
                    }
                }
                else
                {
                    _enovaDllPath = value;
                }
            }
        }

        /// <summary>
        /// The highest Version wins; the result is null when no folder parses.
        /// </summary>
        public static Tuple<string, Version> GetNewestVersion(string value) => GetInstaledVersions(value).OrderByDescending(v => v.Item2).FirstOrDefault();

        /// <summary>
        /// The template's last backslash marks the folder to scan, so the placeholder belongs in
        /// the last segment. Each subfolder is kept only if removing the template without its
        /// placeholder, ignoring case, leaves a parsable version: for base\{version}, subfolder
        /// base\12.3.4 leaves 12.3.4 and is kept, while base\old is skipped. A missing folder
        /// yields nothing.
        /// </summary>
        public static IEnumerable<Tuple<string, Version>> GetInstaledVersions(string pathTemplate)
        {
            var indexOfVersion = pathTemplate.LastIndexOf("\\", StringComparison.Ordinal);

            var path = pathTemplate.Substring(0, indexOfVersion);

            if (!Directory.Exists(path))
            {
                yield break;
            }

            var dirs = Directory.GetDirectories(path);

            var tmp = pathTemplate.Replace(VersionMark, "", StringComparison.InvariantCultureIgnoreCase);

            foreach (var dir in dirs)
            {
                Version version;
                var newPath = dir.Replace(tmp, "", StringComparison.InvariantCultureIgnoreCase); ;
                if (Version.TryParse(newPath, out version))
                {
                    yield return new Tuple<string, Version>(dir, version);
                }
            }
        }

        public static Result CheckDbState(string company, string enovaDllPath)
        {
            // Statics are per AppDomain, so the path is set through the proxy for code running in
            // the new domain. BusApplication and Login are created before the loader runs, and the
            // version check then works on the BusApplication handle.
            var domain = CreateDomain();
            var proxy = CreateProxy(domain);
            proxy.SetPath(enovaDllPath);
            var busApp = CreateInstance(domain, "Soneta.Business.App.BusApplication");
            CreateInstance(domain, "Soneta.Business.App.Login");
            proxy.Call(Path.Combine(EnovaDllPath, "Soneta.Start.dll"), "Soneta.Start.Loader", "Load", null);
            var versionState = proxy.VersionCheck(busApp, company);

            var result = new Result();

            if (versionState != VersionState.Ok)
            {
                result.AddError(GetVersionError(company, versionState));
            }

            // Unloading releases the enova assemblies loaded for the check.
            AppDomain.Unload(domain);

            return result;
        }

        private static AppDomain CreateDomain()
        {
            var domainInfo = new AppDomainSetup
            {
                ApplicationBase = Environment.CurrentDirectory
            };

            var newDomain = AppDomain.CreateDomain("CheckerDomain", AppDomain.CurrentDomain.Evidence, domainInfo);
            // Missing assemblies in the new domain are looked up in the enova folder by this
            // handler.
            newDomain.AssemblyResolve += OnDomain_OnAssemblyResolve;

            return newDomain;
        }

        /// <summary>
        /// Creates a proxy in the requesting domain and loads the assembly by its simple name plus
        /// .dll from EnovaDllPath. Any failure returns null, so the runtime reports the assembly as
        /// not found.
        /// </summary>
        static Assembly OnDomain_OnAssemblyResolve(object sender, ResolveEventArgs e)
        {
            try
            {
                var proxy = CreateProxy((AppDomain)sender);
                var assemblyName = new AssemblyName(e.Name);
                var path = Path.Combine(EnovaDllPath, assemblyName.Name + ".dll");
                return proxy.GetAssembly(path);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static ObjectHandle CreateInstance(AppDomain domain, string className)
        {
            // Uses a non-public instance constructor with no arguments from the Soneta.Business
            // assembly; only an ObjectHandle comes back, and the object stays in that domain.
            return domain.CreateInstance("Soneta.Business", className, false, BindingFlags.Instance | BindingFlags.NonPublic, null,
                new object[0], CultureInfo.CurrentCulture, new object[0]);
        }

        private static Proxy CreateProxy(AppDomain appDomain)
        {
            var type = typeof(Proxy);
            // Proxy derives from MarshalByRefObject, so the caller gets a remoting proxy and its
            // calls run inside appDomain.
            return (Proxy)appDomain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName);
        }

        private static string GetVersionError(string company, VersionState state)
        {
            // Each suffix closes the opening quote. VersionState.Error builds its own message, and
            // any state not listed gets the newer-version message.
            var prefix = $"Błąd Enova. Baza danych '{company}";
            switch (state)
            {
                case VersionState.OldDatabase:
                    return prefix + "' pochodzi z poprzedniej wersji programu i wymaga konwersji.";
                case VersionState.OldConfiguration:
                    return prefix + "' wymaga aktualizacji ustawień konfiguracji.";
                case VersionState.TooOldDatabase:
                    return prefix + "' jest zbyt stara. Użyj poprzedniej wersji programu.";
                case VersionState.NoConversionRights:
                    return prefix + "' wymaga aktualizacji lub konwersji lecz operator nie ma wystarczajacych praw. Poinformuj o tym administratora systemu.";
                case VersionState.OldProgramAndNewAddIn:
                    return prefix + "' pochodzi z nowszej wersji programu i nie może zostać skonwertowana przez dodatek.";
                case VersionState.Error:
                    return "Błąd przy pobieraniu stanu bazy " + company;
            }
            return prefix + "' pochodzi z nowszej wersji programu.";
        }
    }

    public class Proxy : MarshalByRefObject
    {
        internal Assembly GetAssembly(string assemblyPath)
        {
            try
            {
                return Assembly.LoadFile(assemblyPath);
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal VersionState VersionCheck(ObjectHandle busAppObjectHandle, string company)
        {
            var busAppObject = busAppObjectHandle.Unwrap();

            // Looks for the indexer, reflected as Item, that takes a string, so that
            // busApp[company] can be read; without one the check reports Ok.
            var item = busAppObject.GetType().GetProperties()
                .FirstOrDefault(pr => pr.GetIndexParameters().Any(par => par.ParameterType == typeof(string)) &&
                                      pr.Name == "Item");

            if (item == null) return VersionState.Ok;

            try
            {
                var dbState = item.GetValue(busAppObject, new object[] {company});
                // A null VersionState member falls back to 0 cast to VersionState, and any
                // exception while reading gives Error.
                return (VersionState)(TypeHelper.GetMemberValue(dbState, "VersionState") ?? 0);
            }
            catch (Exception)
            {
                return VersionState.Error;
            }
        }

        /// <summary>
        /// Loads the assembly, creates typeName with its default constructor and invokes the public
        /// method by name with the given parameters.
        /// </summary>
        internal object Call(string assemblyPath, string typeName, string methodName, object[] parameters)
        {
            var assembly = GetAssembly(assemblyPath);
            var instance = assembly.CreateInstance(typeName);
            var method = instance.GetType().GetMethod(methodName);
            return method.Invoke(instance, parameters);
        }

        /// <summary>
        /// Runs in the proxy's domain and sets that domain's copy of EnovaDllPath, including
        /// {version} expansion.
        /// </summary>
        public void SetPath(string path) => VersionChecker.EnovaDllPath = path;

    }
}
