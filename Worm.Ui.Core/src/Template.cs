/*
 * Template rows hold binary content in ByteContent and expose their revision history. Rows of type
 * Plugin are turned into loaded assemblies by writing their bytes to a file under the TEMP
 * directory. Save runs any registered custom actions before the base save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Worm.Authentication;
using Worm.Revisions;

namespace Worm.Ui.Core
{
    [InvisibleInBusinessObjectList]
    public class Template : TemplateBase<Template>, IRevisable
    {
        [DbField(int.MaxValue)]
        public byte[] ByteContent { get; set; }

        public Template()
        {
            // The list is created here, and the name-and-type constructor chains to this one, so
            // both constructors have a usable list.
            _saveCustomActions = new List<System.Action>();
        }

        public Template(string name, TemplateType type) : this()
        {
            Name = name;
            Type = type;
        }

        private readonly List<System.Action> _saveCustomActions;

        private DbSet<Revision> _revisions;

        public DbSet<Revision> Revisions
        {
            // Revisions are loaded on first access and reused afterwards.
            get => _revisions ?? (_revisions = Revision.Load(this));
        }

        public void SetSaveCustomAction(System.Action action)
        {
            _saveCustomActions.Add(action);
        }

        public override Result Save()
        {
            _saveCustomActions?.ForEach(ca => ca());
            return base.Save();
        }

        public static Assembly[] GetAssemblies()
        {
            // A plugin that fails to load is dropped silently, because GetAssembly returns null on
            // any exception.
            return DbObject<Template>.Where(t => t.Type == TemplateType.Plugin).Load().Select(GetAssembly).Where(a => a != null).ToArray();
        }

        private static Assembly GetAssembly(Template plugin)
        {
            try
            {
                // The file name comes from the plugin name through GetUniqueName.
                string path = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), plugin.Name.GetUniqueName());
                var fi = new FileInfo(path);
                // A file that exists and is locked is not rewritten, and the copy already on disk
                // is the one loaded.
                if (!fi.Exists || (fi.Exists && !fi.IsFileLocked()))
                    File.WriteAllBytes(path, plugin.ByteContent);
                return Assembly.LoadFile(path);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Template GetPlugin(string name) => DbObject<Template>.Get(t => t.Type == TemplateType.Plugin && t.Name == name);

        public static Template GetUit(string name) => DbObject<Template>.Get(t => t.Name == name && t.Type == TemplateType.Uit);

        public IEnumerable<FieldDef> NonRevisableFields
        {
            // ModifiedDate is reported as the only non-revisable field.
            get { yield return DbObject<Template>.Adapter.GetFieldDef(t => t.ModifiedDate); }
        }
    }
}
