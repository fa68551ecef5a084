/*
 * Describes a named feature that objects of one type can carry: its shortcut, value type, kind
 * flags, an optional dictionary of allowed values and an optional C# script. Definitions are
 * cached per object type. Script methods named GetValue and SetValue are compiled on demand and
 * cached per method, type and shortcut. Saving or deleting a definition, locally or in another
 * process, clears both caches for its type. Before a save, a duplicate shortcut for the same
 * object type is rejected, and a loaded dictionary is saved first so its id can be stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Worm.Resource;
using Worm.Scripting;

namespace Worm.Features
{
    /// <summary>
    /// Feature definition
    /// </summary>
    [ExportKey("Shortcut")]
    [ExportKey("ObjectTypeName")]
    public sealed class FeatureDef : DbObject<FeatureDef>, IFeatureDef, IFeaturable
    {
        /// <summary>
        /// Holds the loaded definitions for each object type; LoadDefs fills it and ClearCache
        /// empties it.
        /// </summary>
        private static readonly Dictionary<Type, DbSet<FeatureDef>> __typeDefsCache =
            new Dictionary<Type, DbSet<FeatureDef>>();
        /// <summary>
        /// Keys have the form methodName_ObjectTypeName_Shortcut; ClearScriptCache removes entries
        /// by their type-and-shortcut suffix.
        /// </summary>
        private static readonly Dictionary<string, MethodInfo> __scriptMethodCache =
            new Dictionary<string, MethodInfo>();
        private const string GetValueMethodName = "GetValue";
        private const string SetValueMethodName = "SetValue";

        private Dictionary _dictionary;
        private FeatureSet _features;
        static FeatureDef()
        {
            Adapter.ObjectChanged += AdapterOnObjectChanged;
        }

        private static void AdapterOnObjectChanged(object sender, ObjectChangedEventArgs e)
        {
            // Only changes made by other processes are handled; the definition is reloaded to
            // learn which type's caches to clear.
            if (!e.IsRemote)
                return;
            var obj = Get<FeatureDef>(e.DbObjectId);
            if (obj != null)
            {
                ClearCache(obj.ObjectType);
                if(obj.IsScript)
                    ClearScriptCache(obj);
            }
        }

        [DbField(FieldFlags.PrimaryKey)]
        public string Shortcut { get; set; }

        [DbField(100)]
        public string Name { get; set; }

        [DbField(FieldFlags.PrimaryKey)]
        public FeatureDefKind Kind { get; set; }

        [DbField]
        public bool IsRevisable { get; set; }

        [DbField("ObjectType", 100, FieldFlags.PrimaryKey)]
        public string ObjectTypeName { get; set; }

        [DbField("ValueType", 120)]
        public string ValueTypeName { get; set; }

        [DbField(FieldFlags.Nullable)]
        public int? DictionaryId { get; set; }

        [DbField(2147483647, FieldFlags.Nullable)]
        public string Script { get; set; }

        public Type ObjectType
        {
            get { return TypeResolver.ResolveType(ObjectTypeName); }
            set { ObjectTypeName = TypeResolver.ResolveName(value); }
        }

        public Type ValueType
        {
            get { return TypeResolver.ResolveType(ValueTypeName); }
            set { ValueTypeName = TypeResolver.ResolveName(value); }
        }

        public Dictionary Dictionary
        {
            // Reading the dictionary creates one if needed, and OnBeforeSave then saves it. The
            // setter only records the id, or NullId, and drops the cached instance, so the next
            // read loads by that id.
            get { return _dictionary ?? (_dictionary = Dictionary.GetOrCreate(this)); }
            set
            {
                DictionaryId = value != null ? value.Id : NullId;
                _dictionary = null;
            }
        }

        public FeatureSet Features
        {
            get { return _features ?? (_features = new FeatureSet(this)); }
        }

        public bool IsScript
        {
            get { return Script != null; }
            // Turning scripting on keeps any existing script text or sets an empty one; turning it
            // off sets Script to null.
            set { Script = (value ? (Script ?? "") : null); }
        }

        public bool HasGetMethod
        {
            // The HasGet flag alone is not enough: without a script, the getter method is never
            // used.
            get { return IsScript && Kind.HasKind(FeatureDefKind.HasGet); }
            set
            {
                Kind = value
                    ? Kind.SetKind(FeatureDefKind.HasGet)
                    : Kind.ClearKind(FeatureDefKind.HasGet);
            }
        }

        public bool HasSetMethod
        {
            get { return IsScript && Kind.HasKind(FeatureDefKind.HasSet); }
            set
            {
                Kind = value
                    ? Kind.SetKind(FeatureDefKind.HasSet)
                    : Kind.ClearKind(FeatureDefKind.HasSet);
            }
        }

        public bool IsMultiChoose
        {
            get { return Kind.HasKind(FeatureDefKind.MultiChoose); }
            set
            {
                Kind = value
                    ? Kind.SetKind(FeatureDefKind.MultiChoose)
                    : Kind.ClearKind(FeatureDefKind.MultiChoose);
            }
        }

        #region init
        public FeatureDef()
        {
        }

        public FeatureDef(Type objectType, Type valueType, string shortcut)
            : this(FeatureDefKind.Group, objectType, valueType, shortcut)
        {
        }

        public FeatureDef(FeatureDefKind kind, Type objectType, Type valueType, string shortcut)
        {
            Kind = kind;
            ObjectType = objectType;
            ValueType = valueType;
            // Shortcut and Name start out equal; the shorter constructor uses kind Group, which
            // sets no flags.
            Shortcut = Name = shortcut;
        }
        #endregion

        private string CacheKey
        {
            // Names the compiled script in Compilate, for example "FeatureDef_Product_Color" for
            // type Product and shortcut Color.
            get { return "FeatureDef_" + ObjectType.Name + "_" + Shortcut; }
        }

        public static FeatureDef Create<TObj, TVal>(string shortcut)
        {
            return Create(typeof(TObj), typeof(TVal), shortcut);
        }

        public static FeatureDef Create(Type objectType, Type valueType, string shortcut)
        {
            return Create(FeatureDefKind.Group, objectType, valueType, shortcut);
        }

        public static FeatureDef Create(FeatureDefKind kind, Type objectType, Type valueType, string shortcut)
        {
            return new FeatureDef(kind, objectType, valueType, shortcut);
        }

        public static FeatureDef Get(Type objectType, string shortcut)
        {
            return Get(TypeResolver.ResolveName(objectType), shortcut);
        }

        public static FeatureDef Get(string objectTypeName, string shortcut)
        {
            // Searches the object cache first and only then the database, both matching the type
            // name and shortcut exactly.
            return GetCached(
                def => def.ObjectTypeName == objectTypeName &&
                       def.Shortcut == shortcut) ??
                Get<FeatureDef>(def => def.ObjectTypeName == objectTypeName && def.Shortcut == shortcut);
        }

        #region objects


        public Feature GetFeature(IDbObject dbObject)
        {
            return Feature.Get(this, dbObject);
        }
        #endregion



        public static DbSet<FeatureDef> LoadDefs(Type type)
        {
            // The lock is held through the database load, so concurrent callers for a type wait
            // and then share one loaded set.
            lock (__typeDefsCache)
            {
                DbSet<FeatureDef> defs;
                if (__typeDefsCache.TryGetValue(type, out defs))
                    return defs;
                string typeName = TypeResolver.ResolveName(type);
                defs = Where<FeatureDef>(fd => fd.ObjectTypeName == typeName).Load();
                __typeDefsCache.Add(type, defs);
                return defs;
            }
        }

        public MethodInfo GetMethod(string methodName)
        {
            string key = methodName + "_" + ObjectTypeName + "_" + Shortcut;
            MethodInfo method;
            lock (__scriptMethodCache)
            {
                if (__scriptMethodCache.TryGetValue(key, out method))
                    return method;
            }
            // The lock is released during compilation; if two threads compile at once, the
            // ContainsKey check keeps the second Add from throwing.
            var result = new Result();
            Assembly script = Compilate.GetAssembly(CacheKey, Script, result);
            if (result.Succeed)
            {
                var t = script.GetExportedTypes();
                if (t.Any())
                {
                    // Only the first exported type of the compiled assembly is searched, for a
                    // public method with this name. A missing method returns null and is not
                    // cached, and a failed compilation throws with the result text.
                    method = t.First().GetMethod(methodName);
                    if (method != null)
                        lock (__scriptMethodCache)
                        {
                            if (!__scriptMethodCache.ContainsKey(key))
                                __scriptMethodCache.Add(key, method);
                        }
                }
            }
            else
                throw new WormException(string.Format("Błęd kompilacji skryptu:{0}", result));
            return method;
        }

        public object GetScriptValue(IFeaturable context)
        {
            var method = GetMethod(GetValueMethodName);
            // The script method is invoked as static with the context object; without a GetValue
            // method, the value is null.
            return method != null ? method.Invoke(null, new object[] {context}) : default(object);
        }

        public void SetScriptValue(IFeaturable context, object value)
        {
            var method = GetMethod(SetValueMethodName);
            if (method != null)
                method.Invoke(null, new object[] { context, value });
        }

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            // The duplicate check applies only to new definitions, and later steps are skipped
            // once any error is recorded.
            if (IsNew && Get(ObjectTypeName, Shortcut) != null)
                result.AddError("Shortcut", Strings.FeatureDefinitionWithThisShortcutAlreadyExists);
            if(!result.Succeed)
                return;

            if (_dictionary != null)
            {
                result.Append(_dictionary.Save());
                // A new dictionary gets its id only from this save, so the id is copied
                // afterwards.
                DictionaryId = _dictionary.Id;
            }
        }

        protected override void OnAfterDelete(Result result)
        {
            ClearCache(ObjectType);
            base.OnAfterDelete(result);
            // Deleting a definition deletes every feature value stored for it.
            Where<Feature>(feature => feature.DefinitionId == Id).Delete();
        }

        protected override void OnAfterSave(Result result)
        {
            ClearCache(ObjectType);
            if (!IsScript)
                return;
            // Compiled methods and the compiled assembly are dropped only for script definitions,
            // so a changed script is recompiled on its next use.
            ClearScriptCache(this);
        }

        private static void ClearScriptCache(FeatureDef featureDef)
        {
            lock (__scriptMethodCache)
            {
                __scriptMethodCache.Where(
                    mc => mc.Key.EndsWith(featureDef.ObjectType.Name + "_" + featureDef.Shortcut)).ToArray()
                    .ForEach(c => __scriptMethodCache.Remove(c.Key));
            }
            Compilate.Remove(featureDef.CacheKey);
        }

        private static void ClearCache(Type type)
        {
            // With a null type nothing is cleared; otherwise the type's definition list and its
            // cached features are removed.
            if (type != null)
            {
                lock (__typeDefsCache)
                {
                    __typeDefsCache.Remove(type);
                }
                Feature.ClearCache(type);
            }
        }
    }

    /// <summary>
    /// KInd of feature definition
    /// </summary>
    [Flags]
    public enum FeatureDefKind
    {
        /// <summary>
        /// Flags combine by bitwise OR; Group and its aliases are 0, so they mark the absence of
        /// flags rather than a flag of their own.
        /// </summary>
        Group = 0,
        Analytic = 1,
        Script = 2,
        Dictionary = 4,
        MultiChoose = 8,
        HasGet = 0x10,
        HasSet = 0x20,
        Grouped = Group,
        ContainsScript = Script,
        Constant = Group,
        Local = Group,
        SingleValue = Group,
        String = Group,
    }

    public static class FeatureDefExtensions
    {
        public static bool HasKind(this FeatureDefKind current, FeatureDefKind toCheck)
        {
            // True when every bit of toCheck is set, so checking Group (0) is always true. For a
            // Kind of Script | HasGet (0x12), checking HasGet gives 0x12 & 0x10 = 0x10, which is
            // true.
            return (current & toCheck) == toCheck;
        }

        public static FeatureDefKind SetKind(this FeatureDefKind current, FeatureDefKind toSet)
        {
            return current | toSet;
        }

        public static FeatureDefKind ClearKind(this FeatureDefKind current, FeatureDefKind toClear)
        {
            // Clears only the given bits; for example, 0x32 with HasSet cleared becomes 0x12.
            return current & ~toClear;
        }
    }
}
