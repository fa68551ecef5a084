/*
 * Saves a settings subclass as indented JSON in the application data folder under the name given
 * by File, and loads it back by file name. A missing file yields a new default instance, and a
 * parse failure is written to the console before a default instance is returned instead.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using Worm;
using Worm.Settings;

namespace Logistyka.Web {
    public abstract class JsonSettingsBase<T> where T : JsonSettingsBase<T>, new() {
        protected abstract string File { get; }
        public void Save() {
            var jsonStr = JsonConvert.SerializeObject(this, Formatting.Indented);
            System.IO.File.WriteAllText(GetPath(File), jsonStr);
        }

        static string GetPath(string fileName) {
            return System.IO.Path.Combine(Settings.AppDataFolder, fileName);
        }

        public static T Load(string fileName) {
            var path = GetPath(fileName);
            if (System.IO.File.Exists(path)) {
                var jsonStr = System.IO.File.ReadAllText(path);
                try {
                    return JsonConvert.DeserializeObject(jsonStr, typeof(T)) as T;
                }
                catch (Exception e) {
                    Console.WriteLine(e);
                }
            }
            return new T();
        }
    }
}
