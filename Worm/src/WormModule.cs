/*
 * Groups table adapters into modules kept in a static registry and runs database setup over all of
 * them. Install runs in phases: it optionally creates the database through Factory.Provider, then
 * runs every module's BeforeInstall. Each module's tables are created only if nothing has failed
 * by then, and uninstall drops the tables module by module. Each step's Result is appended into
 * one Result, so a failure in one module does not stop the loop over the others. An up-to-date
 * check asks each adapter for the update statements it would need and counts an empty batch as
 * current.
 */
using System.Collections.Generic;
using System.Linq;

namespace Worm
{
    /// <summary>
    /// Base class of a module that owns a set of table adapters.
    /// </summary>
    public abstract class WormModule
    {
        /// <summary>
        /// An hashset of all modules added to the system.
        /// </summary>
        public static readonly HashSet<WormModule> RegisteredModules = new HashSet<WormModule>() ;

        /// <summary>
        /// Table adapters of this module.
        /// </summary>
        public abstract IEnumerable<TableAdapter> RegisteredAdapters { get; }

        public static IEnumerable<TableAdapter> RegisteredModulesAdapters
        {
            get
            {
                // Lazy, so modules registered later are included on every enumeration; an adapter
                // listed by two modules appears twice.
                return RegisteredModules.SelectMany(module => module.RegisteredAdapters);
            }
        }


        #region modules registrations

        public static void RegisterModule(WormModule module)
        {
            // Duplicates are decided by the module's Equals and GetHashCode, which for classes
            // default to reference identity.
            if (!RegisteredModules.Contains(module))
                RegisteredModules.Add(module);
        }

        public static void RegisterModules(IEnumerable<WormModule> modules)
        {
            foreach (WormModule module in modules)
                RegisterModule(module);
        }

        public static void RegisterModules(params WormModule[] modules)
        {
            RegisterModules( (IEnumerable<WormModule>) modules);
        }

        /// <summary>
        /// RegisterModule does not call Init, so callers run this after registering; calling it
        /// twice runs every Init twice.
        /// </summary>
        public static Result InitModules()
        {
            var result = new Result();
            foreach (WormModule module in RegisteredModules)
                result.Append(module.Init());
            return result;
        }

        /// <summary>
        /// Install all modules.
        /// </summary>
        public static Result InstallModules(bool createDatabase = true)
        {
            var result = new Result();
            // This Result is appended first, so a failed database creation also prevents table
            // creation below.
            if (createDatabase)
                result.Append(Factory.Provider.CreateDatabase(false));
            // Run before actions
            foreach (WormModule module in RegisteredModules)
                result.Append(module.BeforeInstall());
            // Create all tables
            if (result.Succeed)
                foreach (WormModule module in RegisteredModules)
                    result.Append(module.Install());
            return result;
        }

        /// <summary>
        /// Uninstall all modules.
        /// </summary>
        public static Result UninstallModules()
        {
            var result = new Result();
            foreach (WormModule module in RegisteredModules)
                result.Append(module.Uninstall());
            return result;
        }

        /// <summary>
        /// Reinstall all modules.
        /// </summary>
        public static Result ReinstallModules()
        {
            // Install runs even if uninstall failed, and it creates the database because
            // createDatabase defaults to true; + combines both Results.
            return UninstallModules() + InstallModules();
        }

        public static bool AreModulesTablesUpToDate()
        {
            // A fresh Result collects any messages from building the batch and is then discarded;
            // only whether statements came back counts.
            return !ModulesUpdateBatch(new Result()).Any();

        }

        public static string[] ModulesUpdateBatch(Result result)
        {
            // Statements come in module order, then adapter order within each module.
            return RegisteredModulesAdapters
                .SelectMany(adapter => adapter.TableUpdateBatch(result))
                .ToArray();
        }

        public bool AreTablesUpToDate()
        {
            return !TablesUpdateBatch(new Result()).Any();

        }

        public string[] TablesUpdateBatch(Result result)
        {
            return RegisteredAdapters
                .SelectMany(adapter => adapter.TableUpdateBatch(result))
                .ToArray();
        }

        #endregion

        #region module's overridables

        // Called once after module is registered
        protected internal virtual Result Init()
        {
            return new Result();
        }

        // Called before install tables
        protected internal virtual Result BeforeInstall()
        {
            return new Result();
        }

        /// <summary>
        /// Virtual so a module can add steps; by default one table is created per adapter, in
        /// RegisteredAdapters order.
        /// </summary>
        public virtual Result Install()
        {
            var result = new Result();
            foreach (TableAdapter adapter in RegisteredAdapters)
                result.Append(adapter.CreateTable());
            return result;
        }

        public virtual Result Uninstall()
        {
            var result = new Result();
            foreach (TableAdapter adapter in RegisteredAdapters)
                result.Append(adapter.DropTable());
            return result;
        }

        /// <summary>
        /// Drops and recreates this module's tables only; unlike ReinstallModules, it creates no
        /// database and runs no BeforeInstall.
        /// </summary>
        public Result Reinstall()
        {
            return Uninstall() + Install();
        }

        #endregion
    }
}
