/*
 * Finds and reads embedded resources of one assembly by a path-like name. GetStream and GetText
 * turn the given name into a manifest name prefixed by the assembly name and match it without
 * regard to case. LoadResourcesNames lists the manifest names under an optional folder that end in
 * a given extension, and returns them with that prefix removed. The manifest name list is fetched
 * from the assembly once and shared by all calls.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Worm.Ui.Core
{
    /// <summary>
    /// https://social.msdn.microsoft.com/Forums/vstudio/en-US/36d34190-b0dd-4341-817e-f063afe26ca3/how-to-get-the-embedded-resource-from-a-different-assembly-?forum=csharpgeneral
    /// </summary>
    public sealed class AssemblyResource
    {
        private readonly Assembly _assembly;
        private string[] _manifestResourceNames;

        public AssemblyResource(Assembly assembly)
        {
            _assembly = assembly;
        }

        /// <summary>
        /// Fetches the manifest names on first access; later calls reuse the same array.
        /// </summary>
        private string[] ManifestResourceNames => _manifestResourceNames ?? (_manifestResourceNames = _assembly.GetManifestResourceNames());

        public Stream GetStream(string resourceName)
        {
            resourceName = FormatResourceName(resourceName);

            // The first manifest name equal to the formatted name, ignoring case, is opened; when
            // none matches, null is returned.
            var name = ManifestResourceNames.FirstOrDefault(rn => rn.Equals(resourceName, System.StringComparison.InvariantCultureIgnoreCase));
            return name == null ? null : _assembly.GetManifestResourceStream(name);
        }

        public string GetText(string resourceName)
        {
            using (var stream = GetStream(resourceName))
            {
                // A missing resource gives null text, not an empty string.
                if (stream == null)
                    return default(string);

                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private string FormatResourceName(string resourceName)
        {
            // Example: for assembly "App", "My Folder/a.txt" becomes "App.My_Folder.a.txt".
            return _assembly.GetName().Name + "." + resourceName.Replace(" ", "_").Replace("\\", ".").Replace("/", ".");
        }

        public IEnumerable<string> LoadResourcesNames(string extension, string folder = null)
        {
            string prefix = _assembly.GetName().Name;
            if (!string.IsNullOrEmpty(folder))
                prefix = prefix + "." + folder;

            // The extension is matched together with its leading dot, so "txt" matches names
            // ending in ".txt".
            var names = ManifestResourceNames.Where(n => n.StartsWith(prefix, System.StringComparison.InvariantCultureIgnoreCase) && n.EndsWith("." + extension, System.StringComparison.InvariantCultureIgnoreCase));
            foreach (var name in names)
            {
                // Strips the prefix and the dot after it: with prefix "App.Sql", "App.Sql.a.sql"
                // yields "a.sql".
                yield return name.Substring(prefix.Length).TrimStart('.');
            }
        }
    }
}
