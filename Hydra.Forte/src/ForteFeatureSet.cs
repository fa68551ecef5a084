/*
 * Holds the feature values of one object and is filled on construction from the stored features
 * for the classification definition derived from the object's type. The indexers find a feature by
 * definition or by shortcut, searching this set first, then storage, and otherwise creating an
 * empty feature and adding it. As a result, a known definition never yields null. Definitions are
 * loaded once, on first use.
 */
using System;
using System.Collections.Generic;

using Worm;
using Worm.Features;

namespace Hydra.Forte
{
    public sealed class ForteFeatureSet : DbSet<ForteFeature>, IFeatureSet
    {
        readonly IFeaturable _dbObject;
        DbSet<ForteFeatureDef> _definitions;
        public ForteFeatureSet(IFeaturable dbObject, Type objectType)
        {
            // The definition id comes from objectType, so the same object under another type gets
            // a different set of features.
            int classDefId = HmClasification.GetDefinitionId(objectType);
            _dbObject = dbObject;
            ClasificationsDefId = classDefId;
            AddRange(ForteFeature.Load(_dbObject, classDefId));
        }
        int ClasificationsDefId { get; }
        public DbSet<ForteFeatureDef> Definitions { get { return _definitions ?? (_definitions = ForteFeatureDef.LoadByDefId(ClasificationsDefId)); } }

        public ForteFeature this[ForteFeatureDef definition]
        {
            get
            {
                // An unknown shortcut reaches this point as a null definition and yields null.
                if (definition == null)
                    return null;
                // A feature found by ForteFeature.Get is returned but not added to the set, so a
                // repeated lookup queries it again.
                ForteFeature feature = Get(f => f.Name == definition.Shortcut) ?? ForteFeature.Get(definition, _dbObject);
                if (feature != null)
                    return feature;
                // The created feature is added, so the next lookup finds it in the set.
                feature = definition.CreateFeature(_dbObject, ClasificationsDefId);
                Add(feature);
                return feature;
            }
        }
        public ForteFeature this[string featureShortcut]
        {
            get { return this[GetDefinition(featureShortcut)]; }
        }

        IFeature IFeatureSet.this[IFeatureDef definition]
        {
            // The cast throws InvalidCastException when the definition is not a ForteFeatureDef.
            get { return this[(ForteFeatureDef)definition]; }
        }

        IEnumerator<IFeature> IEnumerable<IFeature>.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerable<IFeatureDef> GetDefinitions()
        {
            return Definitions;
        }

        IFeature IFeatureSet.this[string shortcut]
        {
            get { return this[shortcut]; }
        }

        private ForteFeatureDef GetDefinition(string featureShortcut)
        {
            // The lookup tries previously cached ForteFeatureDef objects first, then the per-id
            // definition cache, and returns null if neither has the shortcut.
            return ForteFeatureDef.GetCached(fd => fd.ClasificationsDefId == ClasificationsDefId && fd.Shortcut == featureShortcut) ??
                ForteFeatureDef.Get(featureShortcut, ClasificationsDefId);
        }
    }
}
