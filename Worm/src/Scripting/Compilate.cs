/*
 * Stores compiled script assemblies as raw bytes in a database row keyed by name, along with the
 * hash of the script text that produced them. It also keeps a process-wide in-memory cache of
 * loaded assemblies by key. On a cache miss, the static GetAssembly calls
 * ScriptExecuter.GetCompilate, which either reuses the stored row or recompiles and stores the
 * result through Save(assembly, hashCode). Remove drops a cache entry, so the next lookup goes
 * back through that path.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using Worm;
#pragma warning disable 1591

namespace Worm.Scripting
{
    public class Compilate : DbObject<Compilate>
    {
        #region Properties
        [DbField(200, FieldFlags.Index)]
        public String Name { get; set; }
        /// <summary>
        /// Compared with the script text's hash to decide whether the stored bytes are still
        /// current.
        /// </summary>
        [DbField()]
        public Int32 HashCode { get; set; }
        [DbField(Int32.MaxValue)]
        public byte[] Data { get; set; }

        #endregion Properties

        internal Assembly GetAssembly()
        {
            // The assembly is loaded from a byte array, so it has no file location of its own.
            return Assembly.Load(Data);
        }
        
        private byte[] GetBytes(Assembly assembly)
        {
            // Needs an assembly loaded from disk; ScriptExecuter compiles with generateInMemory
            // false before calling Save.
            return System.IO.File.ReadAllBytes(assembly.Location);
        }

        #region Methods

        public static Compilate Get(string name)
        {
            return Get(sc => sc.Name == name);
        }

        public static Compilate GetOrCreate(string name)
        {
            Compilate compilate = Get(name);
            if (compilate == null)
            {
                // The returned object is unsaved until Save runs; GetCompilate uses IsNew to tell
                // it apart from a stored row.
                compilate = new Compilate {Name = name};
            }
            return compilate;
        }

        public Result Save(Assembly assembly, int hashCode)
        {
            Data = GetBytes(assembly);
            HashCode = hashCode;
            return Save();
        }

        #region Cache

        private static readonly Dictionary<string, Assembly> __cache = new Dictionary<string, Assembly>();

        public static Assembly GetAssembly(string key, string script, Result result)
        {
            // A single lock guards both the lookup and the compile, so concurrent callers for any
            // key wait for each other.
            lock (__cache)
            {
                Assembly assembly;
                if (!__cache.TryGetValue(key, out assembly))
                {
                    assembly = ScriptExecuter.GetCompilate(key, script, result);
                    // Failed compilations are not cached, so the next call compiles again; on
                    // failure the returned assembly may be null.
                    if (result.Succeed)
                        __cache.Add(key, assembly);
                }
                return assembly;
            }            
        }
        public static void Remove(string key)
        {
            lock (__cache)
                __cache.Remove(key);            
        }
        #endregion Cache
        #endregion Methods
    }
}
