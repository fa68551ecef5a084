/*
 * Keeps one database row per application, named after the assembly's file product name, with its
 * last recorded version and a linked ProductSetup row that holds the installer bytes. Update
 * compares the running assembly with the stored version. It either uploads the setup.msi found
 * beside the assembly or, when the database is ahead, writes that installer out, starts it and
 * ends the process. UpdateProduct only records a newer version and clears compiled script entries.
 * An assembly must be attached, through the constructor or Get, before SetupPath, AssemblyVersion
 * or the version checks are used.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using Worm.Scripting;

namespace Worm.Ui.Core.Product
{
    [DbTable("Lorvirix.Product")]
    [InvisibleInBusinessObjectList]
    public class Product : DbObject<Product>
    {
        /// <summary>
        /// The "~" is replaced with the assembly's directory, so the installer is expected beside
        /// the executable.
        /// </summary>
        public static string SetupRelPath = @"~\setup.msi";

        [DbField(FieldFlags.Unique)]
        public string Name { get; set; }

        /// <summary>
        /// Stored as a Major.Minor.Build string; the Version property parses it and returns null
        /// when it is empty.
        /// </summary>
        [DbField("Version")]
        private string _version;

        [DbField]
        public int SetupId { get; set; }

        private Assembly _assembly;

        private ProductSetup _setup;
        private bool _useInstaller;

        public bool UseInstaller
        {
            get { return _useInstaller; }
            set { _useInstaller = value; }
        }

        private Assembly Assembly
        {
            get { return _assembly; }
            set
            {
                _assembly = value;
                // A version already loaded from the database is kept; only a product without one
                // takes the assembly's version.
                if (Version == null) Version = AssemblyVersion;
                Name = GetProductName(_assembly);
            }
        }

        public string SetupPath
        {
            get { return SetupRelPath.Replace("~", Path.GetDirectoryName(Assembly.Location)); }
        }

        public Version Version
        {
            get { return !String.IsNullOrEmpty(_version) ? Version.Parse(_version) : null; }
            // The assigned Version must be non-null and must define at least Build, because
            // ToString(3) needs three components.
            set { _version = value.ToString(3); }
        }

        public Version AssemblyVersion
        {
            get { return Assembly.GetName().Version; }
        }

        public ProductSetup Setup
        {
            // Loaded or created on first access, then reused for the object's lifetime.
            get { return _setup ?? (_setup = ProductSetup.GetOrCreate(SetupId)); }
            set
            {
                _setup = value;
                SetupId = value == null ? ZeroId : value.Id;
            }
        }

        public Product()
        {
            
        }

        public Product(Assembly assembly)
        {
            Assembly = assembly;
            
        }

        public static Product GetOrCreate(Assembly assembly)
        {
            return Get(assembly) ?? new Product(assembly);
        }

        public static Product Get(Assembly assembly)
        {
            var name = GetProductName(assembly);
            // The cached copy is tried before a database query. Whichever is found gets the
            // assembly attached, which refreshes Name.
            var product = GetCached(up => up.Name == name) ?? Get(up => up.Name == name);
            if (product != null)
                product.Assembly = assembly;
            return product;
        }

        private static string GetProductName(Assembly assembly)
        {
            // The file's product name is cut to the Name column's declared size, so it matches
            // what a save stores.
            return assembly == null ? null : FileVersionInfo.GetVersionInfo(assembly.Location).ProductName.Truncate(Adapter.GetFieldDef(f => f.Name).Size);
        }

        protected override void OnBeforeSave(Result result)
        {
            // The setup row is saved first, so its Id is known and can be written into SetupId
            // before the product row is saved.
            result.Append(Setup.Save());
            SetupId = Setup.Id;
        }

        protected override void OnAfterDelete(Result result)
        {
            result.Append(Setup.Delete());
        }

        public Result UpdateInstaller()
        {
            Result result = new Result();

            // A missing installer is reported as info, not as an error, and nothing is saved.
            if (File.Exists(SetupPath))
            {
                try
                {
                    Setup.Content = File.ReadAllBytes(SetupPath);
                    Version = AssemblyVersion;
                    result += Save();
                }
                catch (Exception ex)
                {
                    return result.AddError(ex);
                }
            }
            else 
                result.AddInfo("Nie można odnaleźć pliku instalatora '" + SetupPath + "'.");

            return result;
        }

        public Result RunInstaller()
        {
            Result result = new Result();

            // With no stored installer bytes there is nothing to run, so an empty result is
            // returned.
            if (Setup.Content == null || Setup.Content.Length == 0) return result;


            var identity = WindowsIdentity.GetCurrent();
            if (identity == null)
                return result.AddError("Nie udało się pobrać użytkownika systemu operacyjnego.");

            var principal = new WindowsPrincipal(identity);

            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
                return result.AddError("Aby uruchomić instalator aplikacji wymagane są uprawnienia administracyjne użytkownika systemu operacyjnego.");

            try
            {
                File.WriteAllBytes(SetupPath, Setup.Content);
                Process.Start(SetupPath);
                Factory.Terminate();
                // On success the process is killed, so the method only returns when an exception
                // occurs or a check fails.
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                result.AddError(ex);
            }

            return result;
        }

        public CheckVersionResult CheckRunningAssemblyVersion()
        {
            // An unsaved product gives two null versions, which IsAppOrDbUnknown treats as
            // unknown.
            if (IsNew)
                return new CheckVersionResult(null, null);
            return new CheckVersionResult(Assembly.GetName().Version, Version);
        }

        public static Result Update(Assembly assembly)
        {
            Product product = GetOrCreate(assembly);

            // For example, app 2.3.0 against stored 2.2.5 uploads the installer, while app 2.2.0
            // against stored 2.3.0 runs it. Equal versions return an empty result.
            var versionResult = product.CheckRunningAssemblyVersion();

            //instaluj, jeśli product nie istnieje w db lub wersja aplikacji jest nowsza od wersji w db
            if (versionResult.IsAppOrDbUnknown || versionResult.IsAppNewerThanDb)
            {
                return product.UpdateInstaller();
            }
            //uruchom insatlator, jeśli wersja aplikacji jest starsza od wersji w db
            if (versionResult.IsAppOlderThanDb)
            {
                return product.RunInstaller();
            }
            return new Result();
        }

        public static Result UpdateProduct(Assembly assembly)
        {
            var result = new Result();

            var product = GetOrCreate(assembly);

            var versionResult = product.CheckRunningAssemblyVersion();

            if (versionResult.IsAppOrDbUnknown || versionResult.IsAppNewerThanDb)
            {
                product.Version = product.AssemblyVersion;
                result += product.Save();
                if (result.Succeed)
                {
                    result.AddInfo("Zaktualizowano bazę do wersji '" + product.Version + "'.");
                    if (Compilate.Adapter.TableExists())
                    {
                        // Every compiled entry is deleted after a version bump, so scripts are
                        // compiled again on their next use.
                        Compilate.Adapter.All().Load().Delete();
                    }
                }
            }
            return result;
        }

        public static CheckVersionResult CheckVersion(Assembly assembly)
        {
            if (!Adapter.TableExists())
            {
                // Without the product table the database version is null, so the result reads as
                // unknown.
                return new CheckVersionResult(assembly.GetName().Version, null);
            }
            var product = Get(assembly);
            if (product != null)
            {
                // Get attached this assembly, so AssemblyVersion is the running one.
                return new CheckVersionResult(product.AssemblyVersion, product.Version);
            }
            return new CheckVersionResult(null, null);
        }

        public static Product Get(string name)
        {
            return Get(pr => pr.Name == name);
        }
    }
}
