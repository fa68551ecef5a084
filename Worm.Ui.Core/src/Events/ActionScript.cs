/*
 * Stores named scripts as database rows and ties each one to a compiled assembly through a cache
 * key of "ActionScript_" plus the script name. Saving a script, or receiving a remote change to
 * one, removes its cache entry, so the next GetAssembly call compiles the current source. Lookups
 * go through the inherited predicate-based Get, mostly keyed on product and script name.
 * OnBeforeSave fills in a missing product and rejects a second script with the same product and
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Worm.Scripting;

namespace Worm.Ui.Core.Events
{
    [InvisibleInBusinessObjectList]
    public class ActionScript : Events<ActionScript>
    {
        /// <summary>
        /// Runs once per type, so the handler is attached a single time for the whole process.
        /// </summary>
        static ActionScript()
        {
            Adapter.ObjectChanged += AdapterOnObjectChanged;
        }

        private static void AdapterOnObjectChanged(object sender, ObjectChangedEventArgs e)
        {
            // Local saves already clear the cache in OnAfterSave, so only changes reported from
            // elsewhere are handled here.
            if (!e.IsRemote)
                return;
            // Falls back to loading by id when the event carries no object.
            var script = (ActionScript)e.DbObject ?? Get(e.DbObjectId);
            if (script != null)
                Compilate.Remove(script.CacheKey);
        }

        [DbField]
        public string Name { get; set; }

        public override string FullScript
        {
            get { return Source; }
        }

        public UiScript UiScript
        {
            get { return new UiScript { Script = new XmlDocument().CreateCDataSection(Source), Name = Name }; }
        }

        public IEnumerable<UiAction> Actions
		{
			get { return UserView.LoadScriptActions().Where(sa => sa.ScriptName == Name); }
		}

        private string CacheKey
        {
            get { return "ActionScript_" + Name; }
        }
        /// <summary>
        /// Matches on the script name only: the argument is compared with Name, not Product.
        /// </summary>
        public static ActionScript Get(string productName)
        {
            return Get(sa => sa.Name == productName);
        }

        public static ActionScript Get(string productName, UiAction action)
        {
            return Get(sa => sa.Product == productName && sa.Name == action.ScriptName);
        }

        public static ActionScript Get(string productName, UiScript script)
        {
            return Get(sa => sa.Product == productName && sa.Name == script.Name);
        }
            
        public static ActionScript Get(string productName, string script)
        {
            return Get(sa => sa.Product == productName && sa.Name == script);
        }

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            if (string.IsNullOrEmpty(Product))
            {
                var asm = Assembly.GetEntryAssembly();
                Product = asm != null ? asm.GetName().Name : "";
            }
            // Excluding its own Id lets an existing script be saved again under its unchanged
            // name.
            if (Get(acs => acs.Product == Product && acs.Name == Name && acs.Id != Id) != null)
            {
                result.AddError("Skrypt o podanej nazwie istnieje w bazie danych");
            }
        }

        protected override void OnAfterSave(Result result)
        {
            base.OnAfterSave(result);
            if (result.Succeed)
            {
                Compilate.Remove(CacheKey);
            }
        }

        public static UiScript GetScript(string scriptName)
        {
            var script = Get(sa => sa.Name == scriptName);
            return script != null ? script.UiScript : null;
        }

        public static Assembly GetAssembly(UiScript uiScript, Result result)
        {
            // Without a Container, the source stored under the name is compiled, falling back to
            // the given script's text, under the key "ActionScript_Print" for a script named
            // Print. With a Container and view Orders, the key becomes "ActionScript_Orders_Print"
            // and the passed text is always used.
            return Compilate.GetAssembly("ActionScript_" + (uiScript.Container != null ? uiScript.ViewName + "_" : "") + uiScript.Name, uiScript.Container == null
                                                                                                                ? ((GetScript(uiScript.Name)
                                                                                                                    ??
                                                                                                                    uiScript)
                                                                                                                   .Script
                                                                                                                   .Value)
                                                                                                                : uiScript.Script.Value, result);
        }
    }
}
