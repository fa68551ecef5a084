/*
 * Compiles C# source text with the CodeDom C# provider, using every loadable DLL under the
 * application base directory plus the already-loaded assemblies as references. It then reports
 * errors into a Result or runs a named method in the output. An instance compiles its script
 * lazily once and reuses the CompilerResults for later Execute calls. The static helpers serve
 * Validate and Compilate, whose GetCompilate recompiles only when the script hash differs from the
 * stored one. A process-wide AssemblyResolve handler maps requests to already-loaded assemblies by
 * simple name.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Worm.Scripting
{
    public class ScriptExecuter
    {
        /// <summary>
        /// Loaded once so that its file location can always be added to the compiler references.
        /// </summary>
        private static readonly Assembly __systemRuntime = Assembly.Load("System.Runtime, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
        private readonly string _script;
        private CompilerResults _compilerResult;
        /// <summary>
        /// When true, the compiler emits debug information and leaves its temporary files on disk.
        /// </summary>
        public static bool KeepDebugInformation;

        public ScriptExecuter(string script)
        {
            _script = script;
        }

        /// <summary>
        /// Compiles on first access and caches the result, so the script is compiled at most once
        /// per instance.
        /// </summary>
        public CompilerResults CompilerResults => _compilerResult ?? (_compilerResult = Compile(_script));

        public bool HasErrors => CompilerResults.Errors.HasErrors;

        public IEnumerable<CompilerError> Errors =>
            GetErrors(CompilerResults);

        public Result Execute(string typeName, string methodName, object[] param = null)
        {
            var result = new Result();
            if (_compilerResult == null)
                _compilerResult = Compile(_script);
            if (HasErrors)
            {
                foreach (var compilerError in Errors)
                    result.AddError(compilerError.ToString());
                return result;
            }
            var assembly = _compilerResult.CompiledAssembly;
            try
            {
                // An unknown type name makes GetType return null, and the resulting exception is
                // caught below; the type needs a public parameterless constructor.
                var obj = Activator.CreateInstance(assembly.GetType(typeName));

                // Only public methods are found; an overloaded name makes GetMethod throw, which
                // is also caught below.
                var methodInfo = obj.GetType().GetMethod(methodName);
                if (methodInfo == null)
                    return result.AddError($"Nie znaleziono metody {methodName} w {typeName}");
                // A null param passes no arguments; the method's return value becomes the result
                // data.
                result.Data = methodInfo.Invoke(obj, param);
            }
            catch (Exception ex)
            {
                result.AddError(ex.Message);
                // Invoke wraps exceptions thrown by script code, so the inner exception carries
                // the script's own error.
                var ex2 = ex.InnerException;
                if (ex2 != null)
                    result.AddError(ex2);
            }
            return result;
        }

        public static Result Validate(string script)
        {
            var result = new Result();
            // Null or empty text fails immediately without running the compiler.
            if (!string.IsNullOrEmpty(script))
            {
                var compilerResult = Compile(script);
                Validate(compilerResult, result);
            }
            else
            {
                result.AddError("Skrypt jest pusty.");
            }
            return result;
        }

        public static void Validate(CompilerResults compilerResult, Result result)
        {
            // Warnings are filtered out by GetErrors; only real errors are reported.
            if (compilerResult.Errors.HasErrors)
                foreach (var compilerError in GetErrors(compilerResult))
                    result.AddError(compilerError.ToString());
            else
                result.AddInfo("Kompilacja skryptu przebiegła pomyślnie.");
        }

        public static CompilerResults Compile(string script, bool generateInMemory = false)
        {
            using (var provider = CodeDomProvider.CreateProvider("CSharp"))
            {
                // Removing before adding keeps exactly one registration of the handler, however
                // many times Compile runs.
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomainOnAssemblyResolve;
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;
                var options = new CompilerParameters();
                if (KeepDebugInformation)
                    options.IncludeDebugInformation = options.TempFiles.KeepFiles = true;

                foreach (var refAss in GetAssemblyPaths())
                {
                    options.ReferencedAssemblies.Add(refAss);
                }

                var compilerResult = provider.CompileAssemblyFromSource(options, script);

                // On success, the compiled file is loaded into the current domain from its path
                // unless in-memory use was requested.
                if (!compilerResult.Errors.HasErrors && !generateInMemory)
                    Assembly.LoadFrom(new Uri(compilerResult.CompiledAssembly.CodeBase).LocalPath);
                return compilerResult;
            }
        }
        public static Assembly Compile(string script, Result result, bool generateInMemory)
        {
            var compilerResult = Compile(script, generateInMemory);
            Validate(compilerResult, result);
            // Returns null when any error was reported, including errors already in the passed
            // result.
            return result.Fail ? null : compilerResult.CompiledAssembly;
        }
        public static Assembly GetCompilate(string scriptName, string script, Result result)
        {
            var compilate = Compilate.GetOrCreate(scriptName);
            var hashCode = script.GetHashCode();
            // An existing row with the same script hash is reused; otherwise the script is
            // compiled and the save outcome is appended to the result.
            if (!compilate.IsNew && compilate.HashCode == hashCode)
            {
                return compilate.GetAssembly();
            }
            var assembly = Compile(script, result, false);
            if(result.Succeed)
                result.Append(compilate.Save(assembly, hashCode));
            return assembly;
        }
        private static IEnumerable<string> GetAssemblyPaths()
        {
            // Scans the base directory recursively, skipping paths containing "resources" and
            // files that are not managed assemblies.
            var pathAss = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll", SearchOption.AllDirectories).Where(path => !path.Contains("resources") && !IsBadFormat(path));
            var nameAss = AppDomain.CurrentDomain.GetAssemblies()
                .Where(ass => !ass.IsDynamic && !string.IsNullOrEmpty(ass.Location) && !ass.GetName().Name.EndsWith("resources"))
                .OrderBy(assembly => assembly.GlobalAssemblyCache)
                .Select(ass=>ass.Location);
            // Distinct keeps the first path for each assembly name; a DLL found under the base
            // directory is therefore preferred over a loaded copy elsewhere with the same name.
            return pathAss.Concat(nameAss).Concat(new [] { __systemRuntime.Location }).Distinct(new AssembyNameComparer());
        }
        public static IEnumerable<CompilerError> GetErrors(CompilerResults results)
        {
            return results.Errors.Cast<CompilerError>().Where(ce => !ce.IsWarning);
        }
        private static bool IsBadFormat(string path)
        {
            try
            {
                // Native DLLs throw BadImageFormatException and are excluded; other exceptions
                // propagate to the caller.
                AssemblyName.GetAssemblyName(path);
                return false;
            }
            catch (BadImageFormatException)
            {
                return true;
            }
        }

        private static Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs e)
        {
            // Matches on simple name only, ignoring version; returns null when nothing loaded
            // matches.
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(ass => ass.GetName().Name == new AssemblyName(e.Name).Name);
        }

        /// <summary>
        /// Treats two file paths as equal when the assembly names read from their files are equal.
        /// </summary>
        public sealed class AssembyNameComparer : IEqualityComparer<string>
        {
            public bool Equals(string fileA, string fileB)
            {
                if (ReferenceEquals(fileA, fileB))
                    return true;
                if (fileA == null || fileB == null)
                    return false;
                return GetAssemblyName(fileA) == GetAssemblyName(fileB);
            }

            private static string GetAssemblyName(string file)
            {
                var assemblyName = AssemblyName.GetAssemblyName(file).Name;
                // For names with this prefix, the version segment is stripped so that different
                // versions of one library count as duplicates.
                if (assemblyName.StartsWith("DevExpress", StringComparison.InvariantCultureIgnoreCase))
                    return GetNameWithoutVersion(assemblyName);
                return assemblyName;
            }

            private static readonly Regex assemVerExpRegex =
                new Regex(@"(?<name>.*)[.](?<version>v\d+.\d)((?<subName>[.].*)|)", RegexOptions.Compiled);

            /// <summary>
            /// For example, Prefix.v21.1.Data gives name Prefix, version v21.1 and subName .Data,
            /// which yields Prefix.Data; names without a version segment are returned unchanged.
            /// </summary>
            private static string GetNameWithoutVersion(string assemblyName)
            {
                var match = assemVerExpRegex.Match(assemblyName);
                if (!match.Success)
                    return assemblyName;
                return match.Groups["name"].Value + match.Groups["subName"].Value;
            }

            public int GetHashCode(string file)
            {
                // Uses the same normalized name as Equals, so paths that compare equal always
                // share a hash.
                return GetAssemblyName(file).GetHashCode();
            }
        }
    }
}
