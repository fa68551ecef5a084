using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Typ nie jest pokazywany na liście obiektów biznesowych
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class InvisibleInBusinessObjectListAttribute : Attribute
    {
    }

    /// <summary>
    /// Typ obiektu z nazwą do wyboru na listach
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class TypeInfo
    {
        public TypeInfo(Type objectType)
        {
            ObjectType = objectType;
        }

        public Type ObjectType { get; }

        public string Name => ObjectType?.Name;

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            return obj is TypeInfo other && other.ObjectType == ObjectType;
        }

        public override int GetHashCode()
        {
            return ObjectType?.GetHashCode() ?? 0;
        }
    }

    /// <summary>
    /// Obiekty rozszerzające obiekt (IPropertyExtendable)
    /// </summary>
    public class ExtendedObjectSet : List<IDbObject>
    {
    }

    /// <summary>
    /// Interfejs znacznikowy podmiotów (interfejsy obiektów, np. kontrahent)
    /// </summary>
    public interface ISubject
    {
    }

    /// <summary>
    /// Dodatki (biblioteki) zapisane w bazie jako szablony typu Plugin
    /// </summary>
    public static class PluginModule
    {
        private static Assembly[] _assemblies;

        public static IEnumerable<Assembly> Assemblies => _assemblies ?? (_assemblies = Template.GetAssemblies());
    }

    /// <summary>
    /// Moduł komunikatora (uprawnienie 10007); nie ma własnych tabel
    /// </summary>
    public class MessengerModule : WormModule
    {
        public override IEnumerable<TableAdapter> RegisteredAdapters => Enumerable.Empty<TableAdapter>();
    }
}
