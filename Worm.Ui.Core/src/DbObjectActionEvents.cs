/*
 * Builds the C# source of a script class that holds event handler overrides for the object type of
 * one table adapter. WorkScript starts with the usings and grows as Add appends override methods,
 * at most one per handler name. FullScript wraps the script body in a namespace and a class named
 * after the object type, deriving from DbObjectEventBase. Handler names come from the Description
 * attributes of DbObjectActionEventType, and IsEventExist looks for them by text search in
 * WorkScript.
 */
using Worm.Ui.Core;
using System.ComponentModel;
using System.Linq;

using System;

namespace Worm.Ui.Core
{
    public class DbObjectActionEvents : UiEventBase
    {
        private readonly TableAdapter _adapter;

        const string EventModifiers = "public override void";
        const string EventChangingArgs = "(object sender, ObjectChangingEventArgs args)";
        const string EventChangedArgs = "(object sender, ObjectChangedEventArgs args)";

        const string DefaultEventContent = "\t";

        public override string FullScript
        {
            get
            {
                // Dots become underscores so the type name is a valid identifier, e.g.
                // "Shop.Order" gives class Shop_Order in namespace Shop_Order_Namespace.
                string className = _adapter.ObjectTypeName.Replace(".", "_");

                return GetUsings() + Environment.NewLine +
                    $"namespace {className}_Namespace {{" + Environment.NewLine +
                    $"public class {className} : DbObjectEventBase {{" + Environment.NewLine +
                    $"public {className}(TableAdapter adapter) : base(adapter) {{ }}" + Environment.NewLine +
                    $"{GetScriptWithoutUsings()}" + Environment.NewLine +
                    $"}}" + Environment.NewLine +
                    $"}}";
            }
        }

        public string ObjectTypeName => _adapter.ObjectTypeName;

        public DbObjectActionEvents(TableAdapter adapter)
        {
            _adapter = adapter;
            // Seeds the script with the usings, so WorkScript is not empty afterwards and Add puts
            // a blank line even before the first handler.
            WorkScript = Usings + Environment.NewLine;
        }

        public enum DbObjectActionEventType
        {
            [Description("OnObjectUpdated")]
            ObjectUpdated,
            [Description("OnObjectUpdating")]
            ObjectUpdating,
            [Description("OnObjectDeleted")]
            ObjectDeleted,
            [Description("OnObjectDeleting")]
            ObjectDeleting,
            [Description("OnObjectInserted")]
            ObjectInserted,
            [Description("OnObjectInserting")]
            ObjectInserting,
            [Description("OnBeforeEdit")]
            BeforeEdit,
            [Description("OnBeforeCancelEdit")]
            BeforeCancelEdit
        }

        /// <summary>
        /// An omitted content is an empty string, so the generated body holds only the tab indent.
        /// </summary>
        public void Add(DbObjectActionEventType eventType, string eventContent = "")
        {
            Add(GetName(eventType), eventContent);
        }

        public string GetName(DbObjectActionEventType eventType)
        {
            return eventType.GetDescription();
        }

        public bool IsEventExist(DbObjectActionEventType eventType)
        {
            // Plain substring search: a handler counts as present if its name appears anywhere in
            // the script text.
            return WorkScript.Contains(GetName(eventType));
        }

        private void Add(string eventName, string eventContent = DefaultEventContent)
        {
            var nl = string.IsNullOrEmpty(WorkScript) ? "" : "\n\n";
            // A name already in the script leaves it unchanged, so repeated calls add no
            // duplicate. Names ending in "ed", like OnObjectUpdated, get ObjectChangedEventArgs;
            // all others, including OnBeforeEdit, get ObjectChangingEventArgs.
            if (WorkScript != null && !WorkScript.Contains(eventName))
                WorkScript = WorkScript + nl +
                    $"{EventModifiers} {eventName} {(eventName.ToLower().EndsWith("ed") ? EventChangedArgs : EventChangingArgs)} {{\n" +
                    $"{DefaultEventContent}{eventContent}\n" +
                    $"}}";
        }
    }
}
