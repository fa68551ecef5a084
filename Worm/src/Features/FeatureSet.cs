/*
 * Holds the features of one database object and resolves them by definition or by shortcut through
 * that object's runtime type. A lookup first checks features already in the set, then the feature
 * cache and database, and finally creates a new feature. The result is added to the set with the
 * owner set as its context.
 */
using System.Collections.Generic;

namespace Worm.Features
{
    public sealed class FeatureSet : DbSet<Feature>, IFeatureSet
    {
        private DbObject _dbObject;
        private DbSet<FeatureDef> _definitions;
        public FeatureSet(DbObject dbObject)
        {
            _dbObject = dbObject;
        }

        public DbSet<FeatureDef> Definitions
        {
            get
            {
                // Loaded once per set from the per-type definition cache.
                return _definitions ?? (_definitions = FeatureDef.LoadDefs(_dbObject.GetType()));
            }
        }

        public new Feature this[FeatureDef definition]
        {
            get
            {
                if (definition == null)
                    return null;
                Feature feat;
                // Searches only features already held in this set, before any cache or database
                // lookup.
                feat = Get(f => f.DefinitionId == definition.Id &&
                                f.ObjectId == _dbObject.Id);
                if (feat != null)
                    return feat;
                feat = Feature.Get(definition, _dbObject) ??
                    new Feature(definition, _dbObject);
                Add(feat);
                feat.SetContext(_dbObject);
                return feat;
            }
            set
            {
                if (value == null || definition == null)
                    return;
                // Assignment copies only the value text into this set's own feature for the
                // definition, creating that feature if needed, rather than storing the given
                // feature.
                this[definition].ValueText = value.ValueText;
            }
        }

        public Feature this[string featureShortcut]
        {
            get { return this[GetDefinition(featureShortcut)]; }
            set
            {
                // An unknown shortcut gives a null definition, so the getter returns null and the
                // setter does nothing.
                var definition = GetDefinition(featureShortcut);
                this[definition] = value;
            }
        }

        IFeature IFeatureSet.this[IFeatureDef definition]
        {
            get { return this[(FeatureDef) definition]; }
        }

        IFeature IFeatureSet.this[string shortcut]
        {
            get { return this[shortcut]; }
        }

        IEnumerator<IFeature> IEnumerable<IFeature>.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerable<IFeatureDef> GetDefinitions()
        {
            return Definitions;
        }

        private FeatureDef GetDefinition(string featureShortcut)
        {
            return FeatureDef.Get(_dbObject.GetType(), featureShortcut);
        }

        public void SetContext(DbObject featObject)
        {
            _dbObject = featObject;
        }
    }
}
