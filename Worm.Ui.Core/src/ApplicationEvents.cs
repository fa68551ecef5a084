/*
 * Keeps one compiled application-event script alive, stored as an instance in the static
 * ApplicationEventInstance. Init unloads any previous instance and compiles FullScript through
 * Compilate under a fixed cache key. It then creates the script's event class by its full type
 * name. A local save, or a change on this type reported by Adapter.ObjectChanged as remote, calls
 * ClearCache. ClearCache drops the cached assembly and runs Init again, so running code follows
 * the stored script.
 */
using System;
using System.Linq;
using System.Reflection;
using Worm.Scripting;

namespace Worm.Ui.Core
{
    [InvisibleInBusinessObjectList]    
    public class ApplicationEvents : Events<ApplicationEvents>
    {
        static ApplicationEvents()
        {
            // Hooked once per process in the static constructor, so remote changes are handled
            // only after this type is first touched.
            Adapter.ObjectChanged += AdapterOnObjectChanged;
        }

        private static void AdapterOnObjectChanged(object sender, ObjectChangedEventArgs e)
        {
            // Local changes are skipped here because OnAfterSave already refreshes the cache for
            // them.
            if (!e.IsRemote)
                return;

            // Uses the object carried by the event if present, otherwise looks one up by
            // e.DbObjectId.
            var appEvents = (ApplicationEvents) e.DbObject ?? Get(e.DbObjectId);
            if (appEvents != null)
                ClearCache(appEvents);
        }

        /// <summary>
        /// Every instance shares this one key, so removing it drops whichever script was compiled
        /// last.
        /// </summary>
        private string CacheKey
        {
            get { return "ApplicationEvents"; }
        }

        /// <summary>
        /// Usings come first so they sit outside the namespace; Source becomes the body of
        /// UiApplicationEventClass, whose full name Init searches for.
        /// </summary>
        public override string FullScript => string.Join(Environment.NewLine,
            Usings,
            "namespace UiApplicationEvent_Namespace {",
            "public class UiApplicationEventClass : UiApplicationEventBase {",
            Source,
            "}",
            "}");

        public static ApplicationEvents Get(string productName)
        {
            return Get(ae => ae.Product == productName);
        }

        public static Result Init(ApplicationEvents applicationEvents)
        {
            var res = new Result();
            if (applicationEvents == null)
                return res;

            // Unloads the old instance before compiling, so it is gone even if the new script
            // fails to compile.
            DeinitApplicationEvents();

            var appAssembly = Compilate.GetAssembly(applicationEvents.CacheKey, applicationEvents.FullScript, res);
            if (res.Succeed)
            {
                var appType = appAssembly.GetTypes().FirstOrDefault(t => t.FullName
                                                                         == "UiApplicationEvent_Namespace.UiApplicationEventClass");
                // If the compiled assembly lacks the expected class, the result is returned with
                // no new instance created.
                if (appType == null) return res;

                ApplicationEventInstance = Activator.CreateInstance(appType);
            }

            return res;
        }

        public static object ApplicationEventInstance;

        public static void DeinitApplicationEvents()
        {
            // zdejmujemy event-y poprzedniej appEvents
            var miUnload = ApplicationEventInstance?.GetType().GetMethod("UnloadEvents");
            // ApplicationEventInstance is cleared only after an UnloadEvents method was found and
            // invoked.
            if (miUnload == null) return;

            miUnload.Invoke(ApplicationEventInstance, null);
            ApplicationEventInstance = null;
        }

        protected override void OnAfterSave(Result result)
        {
            base.OnAfterSave(result);
            ClearCache(this);
        }

        private static void ClearCache(ApplicationEvents appEvents)
        {
            // czyścimy cache skompilowanego pliku
            Compilate.Remove(appEvents.CacheKey);
            // Recompiles at once, so the new script's instance replaces the old one without
            // waiting for another call.
            Init(appEvents);
        }       
    }
}
