/*
 * Loads the enova runtime once per process and resolves Soneta and related assemblies from a
 * configurable directory through an AssemblyResolve handler installed by the static constructor.
 * The usual order is to set EnovaDllPath, call SetConnection and set WithExtensions, then call
 * Load or LoadAsync, then InitModules, and then create sessions. SetConnection matters before Load
 * because extension setup reads DefaultCredential. Sessions, databases and transactions all
 * resolve the company through DefaultCredential unless a credential is passed explicitly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Hydra.Core;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.Db;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Kasa;
using Soneta.Start;
using Soneta.Tools;
using Soneta.Zadania;
using Soneta.Core;
using Worm;

namespace Hydra.Enova
{
    public static class EnovaLoader
    {
        /// <summary>
        /// Default enova dll dir path (dlls location).
        /// </summary>
        public static string DefaultEnovaDllPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
            "Soneta", "Enova {version}");

        private const string SystemCoreAssName = "System.Core";

        public const string DatabaseXmlFileName = "Lista baz danych.xml";
        public static string DatabaseConfigFile
        {
            get
            {
                // Resolves the path through Soneta storage, while LoadDatabases opens the same
                // file name through FileStorageProvider.Global.
                return Soneta.Tools.Storage.GetStreamFullPath(DatabaseXmlFileName);
            }
        }

        private static string _enovaDllPath;
        public static string EnovaDllPath
        {
            get => _enovaDllPath;
            // A value containing "{version}" is passed to VersionChecker.GetNewestVersion, and
            // Item1 of the result becomes the path. If that returns null, or the value has no
            // placeholder, the string is stored unchanged, placeholder included.
            set
            {
                if (value != null && value.Contains("{version}"))
                {
                    // Set version depended path.
                    Tuple<string, Version> newestVersionTuple = VersionChecker.GetNewestVersion(value);
                    if (newestVersionTuple != null)
                    {
                        _enovaDllPath = newestVersionTuple.Item1;
                        return;
                    }
                }
                _enovaDllPath = value;
            }
        }

        /// <summary>
        /// Set only after a successful InitModules, without locking, so two threads calling it at
        /// once may both run it.
        /// </summary>
        private static bool _isModulesInit;
        private static Loader _loader;
        private static readonly object _loadLock = new object();
        /// <summary>
        /// Volatile so the unlocked checks in Load and LoadAsync see a completed load without
        /// taking the lock.
        /// </summary>
        private static volatile bool _isLoaded;

        /// <summary>
        /// The handler is registered before any Load call, but it does nothing until EnovaDllPath
        /// is non-empty.
        /// </summary>
        static EnovaLoader()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(EnovaDllPath))
                {
                    // Load Soneta's dlls from custom dir 
                    var name = new AssemblyName(e.Name).Name;
                    // System.Core is taken from the assemblies already loaded in the domain
                    // instead of from the enova directory.
                    if (name == SystemCoreAssName)
                        return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(assembly => assembly.GetName().Name == SystemCoreAssName);

                    // Only names starting with a DllPrefixes entry are searched; any other name
                    // falls through to null.
                    if (DllPrefixes.Any(name.StartsWith))
                    {
                        string enovaDllPathWithSub = EnovaDllPath;
                        // Satellite resource assemblies are looked up in an "en" subfolder, so
                        // "Soneta.Business.resources" resolves to
                        // <EnovaDllPath>\en\Soneta.Business.resources.dll.
                        if (name.Contains(".resources"))
                            enovaDllPathWithSub = Path.Combine(enovaDllPathWithSub, "en");
                        string fileName = Path.Combine(enovaDllPathWithSub, name + ".dll");
                        try
                        {
                            // A missing file or a load exception both return null and are not
                            // rethrown.
                            return File.Exists(fileName) ? Assembly.LoadFile(fileName) : null;
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    }
                }
                return null;
            };
        }

        /// <summary>
        /// Read by Load and copied into the Loader; it also decides whether the extension list is
        /// built, so it must be set before Load.
        /// </summary>
        public static bool WithExtensions=false;

        /// <summary>
        /// Public and mutable; the resolve handler reads it on every request, so changes take
        /// effect for later resolutions.
        /// </summary>
        public static string[] DllPrefixes = new[] { "Soneta.", "Devart.", "Oracle.", "System.ValueTuple" };
        public static async System.Threading.Tasks.Task LoadAsync(string appName = null)
        {
            if (_isLoaded) return;
            // Runs the same synchronous Load on a thread-pool thread, so both entry points share
            // one lock and flag.
            await System.Threading.Tasks.Task.Run(() => Load(appName));
        }

        /// <summary>
        /// Uses double-checked locking. If _loader.Load throws, _isLoaded stays false and a later
        /// call builds a new Loader and tries again.
        /// </summary>
        public static void Load(string appName = null)
        {
            if (_isLoaded) return;
            lock (_loadLock)
            {
                if (_isLoaded) return;
                _loader = new Loader { WithExtensions = WithExtensions, WithExtra = false, WithUI = true };

                if (WithExtensions)
                    InitDatabaseExtensions();

                _loader.Load();

                // The application name is changed only when one is supplied; the default null
                // leaves it as it was.
                if (appName != null)
                    BusApplication.Instance.ApplicationName = appName;

                _isLoaded = true;
            }
        }

        /// <summary>
        /// Creates a session with DefaultCredential and obtains each module instance in it. Only
        /// the first successful call has any effect, so later calls with different flags do
        /// nothing.
        /// </summary>
        public static void InitModules(bool cacheTaskScripts = false, bool initHandelChildRel = false)
        {
            if (_isModulesInit) return;

            using (var session = CreateSession())
            {
                CoreModule.GetInstance(session);
                var businessMod = BusinessModule.GetInstance(session);
                var handelMod = HandelModule.GetInstance(session);
                CRMModule.GetInstance(session);
                KasaModule.GetInstance(session);

                if (cacheTaskScripts)
                    CacheTaskScripts(businessMod);
                if (initHandelChildRel)
                    InitTableChildRelations(handelMod);
            }

            _isModulesInit = true;
        }

        private static void InitTableChildRelations(HandelModule handelModule)
        {
            var rel1 = handelModule.DokHandlowe.ForeignRelations;
            var rel2 = handelModule.PozycjeDokHan.ForeignRelations;
            var rel3 = handelModule.Towary.Towary.ForeignRelations;
        }

        /// <summary>
        /// Search for tasks and cache scripts.
        /// </summary>
        private static void CacheTaskScripts(BusinessModule businessMod)
        {
            // Only the first unlocked task definition with that name is used; if there is none,
            // nothing happens.
            var elementTask = businessMod.TaskDefs.ByName[EnovaObject<StoreDocument>.EnovaObjectName].FirstOrDefault(et => !et.Locked);
            if (elementTask != null)
                businessMod.FeatureDefs.GetTaskCalculator(elementTask);
        }

        /// <summary>
        /// Sets default enova connection credential.
        /// </summary>
        public static void SetConnection(string company, string user, string password, bool integrated = false)
        {
            DefaultCredential = new SessionCredential(company, user, password, integrated);
        }

        /// <summary>
        /// Used by the parameterless CreateSession, by GetDatabase when it gets no credential, by
        /// CreateDbTransaction and by InitDatabaseExtensions.
        /// </summary>
        public static SessionCredential DefaultCredential;

        public static DatabaseCollection LoadDatabases()
        {
            try
            {
                using (var stream = FileStorageProvider.Global.GetStreamReader(DatabaseXmlFileName))
                {
                    return (DatabaseCollection)DatabaseCollection.Serializer.Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                // Any read or deserialization failure is rethrown as InvalidOperationException
                // naming the file, with the original as the inner exception.
                throw new InvalidOperationException(
                    $"Wystąpił błąd podczas wczytywania pliku konfiguracji baz danych '{DatabaseXmlFileName}'", ex);
            }
        }

        public static Session CreateSession(bool readOnly = false, bool config = false, string name = null)
        {
            return CreateSession(DefaultCredential, readOnly, config, name);
        }

        /// <summary>
        /// Looks up the database by the credential's company, resyncs its cache, finds or creates a
        /// login and opens a session. The caller owns and disposes the returned session.
        /// </summary>
        public static Session CreateSession(SessionCredential credential, bool readOnly = false, bool config = false, string name = null)
        {
            var database = GetDatabase(credential);
            database.ResyncCache(false);
            var login = GetLogin(database, credential);
            return login.CreateSession(readOnly, config, name);
        }

        /// <summary>
        /// Only logins with an operator are considered. An integrated credential matches the
        /// operator's Trusted value to the current Windows user, while other credentials match by
        /// operator name. When several match, the last one in the collection is reused; otherwise a
        /// new login is made.
        /// </summary>
        private static Soneta.Business.App.Login GetLogin(Database database, SessionCredential credential)
        {
            var loginOut = database.Logins.Where(l => l.Operator != null);
            if (credential.Integrated)
                return loginOut.LastOrDefault(l => l.Operator.Trusted == Environment.UserName) // find user login by trusted windows account. 
                    ?? database.Login(true); // logs in as the trusted windows account, when user is not found.
            return loginOut.LastOrDefault(l => l.Operator.Name == credential.User) // find user by name. 
                ?? database.Login(false, credential.User, credential.Password); // logs in as user.
        }

        private static void InitDatabaseExtensions()
        {
            // Without a company in DefaultCredential no extension list is set up, so SetConnection
            // must run before Load for extensions to apply.
            if (string.IsNullOrEmpty(DefaultCredential?.Company)) return;

            _loader.InitAllowedExtension(null);

            foreach (var extension in ExtensionInfo.Load())
            {
                // Extensions whose Stamp is 0 are left out of the allowed list.
                if (extension.Stamp == 0) continue;
                _loader.AddAllowedExtension(extension.Name, (long)extension.HashData, extension.GetBinary);
            }
        }

        public static Database GetDatabase(SessionCredential credential = null)
        {
            // A null credential falls back to DefaultCredential, and the database is looked up by
            // company name.
            return BusApplication.Instance[(credential ?? DefaultCredential).Company];
        }

        public static EnovaDbTransaction CreateDbTransaction()
        {
            return new EnovaDbTransaction(GetDatabase().Logout());
        }

        public static Context CreateContext(Session session)
        {
            // Context is created through its non-public constructor, and its "session" and "data"
            // members are set by name through reflection. The method therefore depends on Context
            // having members with exactly those names.
            Context context = (Context)Activator.CreateInstance(typeof(Context), true);
            TypeHelper.SetMemberValue(context, "session", session);
            TypeHelper.SetMemberValue(context, "data", new System.Collections.ArrayList());
            return context;
        }
    }
}
