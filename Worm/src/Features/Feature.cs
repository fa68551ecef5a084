/*
 * Stores the value of one feature definition for one object, or for no object when ObjectId is
 * NullId. Lookups are cached in a process-wide map keyed by definition and object ids. Reads and
 * writes go through the definition's script methods when it declares them; otherwise they go
 * straight to the stored text. Saving or deleting a feature drops its cache entry, saving can
 * record a revision, and remote change notifications from the adapter evict entries changed
 * elsewhere.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Worm.Revisions;
using Worm.Scripting;

namespace Worm.Features
{
    /// <summary>
    /// Stores value (features, properties) of an object
    /// </summary>
    [DbCache(CacheMode.Total, 100000, 1800)]
    public sealed class Feature : TypedValueObject<Feature>, IRevisable, IFeature
    {
        private IFeaturable _context;
        /// <summary>
        /// Maps combined definition and object id keys to loaded features. Lookups that found no
        /// row are stored as null, so repeated misses skip the database until the entry is removed.
        /// All access happens under a lock on this map.
        /// </summary>
        private static readonly Dictionary<ulong, Feature> __cache = new Dictionary<ulong, Feature>();

        private FeatureDef _definition;
        private DbSet<Revision> _revisions;

        [DbField(FieldFlags.PrimaryKey)]
        public int DefinitionId { get; set; }

        /// <summary>
        /// Unique identifier of related object
        /// </summary>
        [DbField(FieldFlags.Nullable | FieldFlags.PrimaryKey)]
        public int? ObjectId { get; set; }

        [DbField("Value", 2147483647, FieldFlags.Nullable)]
        public override string ValueText { get; set; }

        public override Type Type
        {
            get { return Definition.ValueType; }
            set
            {
                Definition.ValueType = value;
            }
        }


        public FeatureDef Definition
        {
            get
            {
                return _definition ?? (_definition = Get<FeatureDef>(DefinitionId));
            }
            set
            {
                _definition = value;
                DefinitionId = value != null ? value.Id : ZeroId;
            }
        }

        DbSet<Revision> IRevisable.Revisions
        {
            get { return _revisions ?? (_revisions = Revision.Load(this)); }
        }

        private IFeaturable Context
        {
            get
            {
                // Resolves the owning object from the definition's object type and ObjectId, using
                // 0 when ObjectId is null, and keeps it.
                return _context ?? (_context = DbObject.GetOrCreate(Definition.ObjectType, ObjectId.GetValueOrDefault()) as IFeaturable);
            }
        }

        public Feature()
        {

        }

        static Feature()
        {
            Adapter.ObjectChanged += AdapterOnObjectChanged;
        }

        private static void AdapterOnObjectChanged(object sender, ObjectChangedEventArgs e)
        {
            // Only remote changes are handled here; the feature is reloaded by id to learn which
            // cache key to evict.
            if (!e.IsRemote)
                return;
            var feat = Get<Feature>(e.DbObjectId);
            if (feat != null)
            {
                lock (__cache)
                    __cache.Remove(GetCacheKey(feat.DefinitionId, feat.ObjectId));
            }
        }

        public Feature(FeatureDef def, IDbObject context = null)
        {
            _context = context as IFeaturable;
            Definition = def;
            ObjectId = context != null ? context.Id : NullId;
        }

        public static Feature Get(FeatureDef def, IDbObject obj)
        {
            var key = GetCacheKey(def.Id, obj.Id);
            Feature ret;
            lock (__cache)
                if (__cache.TryGetValue(key, out ret))
                    return ret;

            ret = Get<Feature>(f => f.DefinitionId == def.Id && f.ObjectId == obj.Id);
            AddToCache(key, ret);
            return ret;
        }

        private static void AddToCache(ulong key, Feature feat)
        {
            lock (__cache)
            {
                if (!__cache.ContainsKey(key))
                    __cache.Add(key, feat);
                else 
                    __cache[key] = feat;
            }
        }

        private static ulong GetCacheKey(int defId, int? objId)
        {
            // The definition id fills the high 32 bits and the object id (ZeroId when null) fills
            // the low 32 bits. Int32.GetHashCode returns the value itself, so definition 3 with
            // object 7 gives 0x0000000300000007.
            return ((ulong)defId.GetHashCode()) << 32 | ((uint)(objId ?? ZeroId).GetHashCode());
        }

        public static Feature GetOrCreate(FeatureDef def, IDbObject obj)
        {
            // A feature created here is not stored; the null that Get cached for its key is
            // removed when the feature is saved.
            return Get(def, obj) ?? new Feature(def, obj);
        }

        public override object GetValue()
        {
            if (Definition.HasGetMethod)
                return Definition.GetScriptValue(Context);
            return RestoreValue();
        }

        public object RestoreValue()
        {
            return base.GetValue();
        }

        public override Feature SetValue(object value)
        {
            // The script setter runs first, and the value is still stored in ValueText afterwards.
            if (Definition.HasSetMethod)
                Definition.SetScriptValue(Context, value);
            return StoreValue(value);
        }

        public Feature StoreValue(object value)
        {
            return base.SetValue(value);
        }

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            if (Definition == null)
                result.AddError("Feature.Definition", Resource.Strings.FeatureDefinitionIsNotValid);
            // Records whether anything changed before saving, so OnAfterSave can decide whether to
            // write a revision.
            result.Data = IsChanged;
        }

        protected override void OnAfterSave(Result result)
        {
            base.OnAfterSave(result);
            if ((bool)result.Data && Definition.IsRevisable)
                result.Append(Revision.Save(this));
            lock (__cache)
                __cache.Remove(GetCacheKey(DefinitionId, ObjectId));
        }

        protected override void OnAfterDelete(Result result)
        {
            base.OnAfterDelete(result);
            // A feature without an owner object also removes every other feature of the same
            // definition with the same value text.
            if (ObjectId == NullId)
                Where<Feature>(f => f.DefinitionId == DefinitionId && f.ValueText == ValueText).Delete();
            lock (__cache)
                __cache.Remove(GetCacheKey(DefinitionId, ObjectId));
        }

        public void SetContext(DbObject dbObject)
        {
            _context = dbObject as IFeaturable;
        }

        internal static void ClearCache(Type type, int? objectId = null)
        {
            lock (__cache)
            {
                // Evicts entries whose feature belongs to the given object type and, when objectId
                // is given, to that object. The keys are copied first because the map cannot be
                // changed while it is enumerated.
                __cache.Where(c => c.Value != null && c.Value.Definition.ObjectType == type &&
                    (!objectId.HasValue || c.Value.ObjectId == objectId)).Select(c => c.Key).ToArray().
                    ForEach(k => __cache.Remove(k));
            }
        }

        public IEnumerable<FieldDef> NonRevisableFields { get; private set; }

        object IFeature.Value
        {
            get { return Value; }
            set { Value = value; }
        }
    }
}
