/*
 * Registers the Template and UserView adapters, renames their legacy tables and column during
 * Install, and adds permission definitions during Init. Also exposes AssemblyResource wrappers for
 * the assemblies named at construction, looked up lazily among assemblies already loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Worm.Authentication;
using Worm.Core;

namespace Worm.Ui.Core
{
    public class TemplateModule : WormModule
    {
        /// <summary>
        /// Static and overwritten by every constructor, so the most recently constructed module's
        /// names are the ones used.
        /// </summary>
        private static IEnumerable<string> _assemblyNames;
        /// <summary>
        /// Built once on the first read of AssemblyResources; later constructions do not rebuild
        /// it.
        /// </summary>
        private static AssemblyResource[] _resourceAssemblies;

        public TemplateModule()
        {
            _assemblyNames = Enumerable.Empty<string>();
        }

        public TemplateModule(IEnumerable<string> assemblyNames)
        {
            _assemblyNames = assemblyNames ?? Enumerable.Empty<string>();
        }

        public override IEnumerable<TableAdapter> RegisteredAdapters
        {
            get
            {
                yield return DbObject<Template>.Adapter;
                yield return DbObject<UserView>.Adapter;
            }
        }

        public static AssemblyResource[] AssemblyResources
        {
            get
            {
                return _resourceAssemblies ??
                    (_resourceAssemblies = GetAssemblies()
                        .Select(ass => new AssemblyResource(ass))
                        .ToArray());
            }
        }

        private static IEnumerable<Assembly> GetAssemblies()
        {
            // Finds only assemblies already loaded into the current AppDomain, matched by simple
            // name; names with no loaded assembly are skipped.
            return _assemblyNames
                .Select(assemblyName => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName))
                .Where(a => a != null);
        }

        public override Result Install()
        {
            Result result = new Result();

            // Legacy tables are renamed before base.Install runs.
            result.Append(DbObject<Template>.Adapter.RenameTableFrom("UiTemplate"));

            result.Append(DbObject<UserView>.Adapter.RenameTableFrom("UiUserTemplate"));

            // The column rename is tried only while the legacy TemplateName column still exists.
            if (DbObject<UserView>.Adapter.GetFieldDefByDbName("TemplateName") != null)
                result.Append(DbObject<UserView>.Adapter.GetFieldDef(x => x.Name).RenameFieldFrom("TemplateName"));

            return result.Append(base.Install());
        }

        protected override Result Init()
        {
            CreatePermissions();

            ScopeUnitOfWork.ExcludeType(typeof (UserView));

            return base.Init();
        }

        private static void CreatePermissions()
        {
            // Appends to the shared definitions each time it runs; IDs 10000 to 10007 each pair
            // with a display name.
            Permissions.Definitions.AddRange(new KeyValuePair<int, string>[]
            {
                new KeyValuePair<int, string>(10000,"Użytkownicy"),
                new KeyValuePair<int, string>(10001,"Role"),
                new KeyValuePair<int, string>(10002,"Szablony"),
                new KeyValuePair<int, string>(10003,"Szablony wydruków"),
                new KeyValuePair<int, string>(10004,"Obiekty biznesowe"),
                new KeyValuePair<int, string>(10005,"Źródła danych"),
                new KeyValuePair<int, string>(10006,"Zestawy danych"),
                new KeyValuePair<int, string>(10007,"Komunikator"),
            });
        }
    }
}
