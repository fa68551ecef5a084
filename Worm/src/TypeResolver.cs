/*
 * Names types as they are stored in the database (the full name, e.g.
 * "Lorvirix.Manufacture.Business.WorkOrderLine") and finds them back among the loaded
 * assemblies, by full name, assembly-qualified name or, failing those, by the simple class name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Worm
{
    public static class TypeResolver
    {
        private static readonly ConcurrentDictionary<string, Type> __types = new ConcurrentDictionary<string, Type>();

        public static string ResolveName(Type type)
        {
            return type?.FullName;
        }

        /// <summary>
        /// Returns null for an empty name or a type that no loaded assembly holds. Found types are
        /// remembered; missing ones are looked up again, as their assembly may load later.
        /// </summary>
        public static Type ResolveType(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;
            if (__types.TryGetValue(name, out var type))
                return type;
            type = GetSystemType(name)
                   ?? TypeHelper.GetLoadedTypes().FirstOrDefault(t => t.FullName == name)
                   ?? TypeHelper.GetLoadedTypes().FirstOrDefault(t => t.Name == name && !t.IsNested);
            if (type != null)
                __types[name] = type;
            return type;
        }

        private static Type GetSystemType(string name)
        {
            try
            {
                return Type.GetType(name, false);
            }
            catch (Exception)
            {
                // A name that is not a valid type name, or whose assembly fails to load.
                return null;
            }
        }

        /// <summary>
        /// The concrete classes of the loaded assemblies that derive from or implement the type.
        /// </summary>
        public static IEnumerable<Type> GetSubTypes(Type baseType)
        {
            return TypeHelper.GetLoadedTypes().Where(t => t != baseType && t.IsClass && !t.IsAbstract &&
                                                          !t.ContainsGenericParameters && baseType.IsAssignableFrom(t));
        }
    }
}
