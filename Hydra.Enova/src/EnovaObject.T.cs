/*
 * Base class for entities stored in the enova database that adds feature (cecha) access on top of
 * DbObject. Feature reads go through EnovaFeature.GetValue, and each result is kept in a
 * per-object dictionary that is created on first use. SetEnovaFeatureValue changes only that
 * dictionary. Writing to the database is done by SaveFeaturesOnly: it opens an EnovaContext, lets
 * the caller fetch the row, has CommitFeatures assign the values, saves, and then reloads the
 * object. Clear drops the feature set and the local dictionary but keeps NativeFeatures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Core;
using Soneta.Business;
using Worm;
using Worm.Features;

namespace Hydra.Enova
{
    public abstract class EnovaObject<T> : DbObject<T>, IEnovaObject   
        where T : EnovaObject<T>, new()
    {
        private Dictionary<string, object> _enovaFeatureCache;
        private FeatureSet _features;
        private IFeatureSet _nativeFeatures;

        /// <summary>
        /// Keys are compared with the current culture and ignoring case, so "Kolor" and "kolor"
        /// share one entry.
        /// </summary>
        public Dictionary<string, object> EnovaFeaturesCache => _enovaFeatureCache ?? (_enovaFeatureCache = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase));

        public FeatureSet Features
        {
            get
            {
                // Returns null unless a FeaturesModule is among the registered Worm modules.
                // Otherwise one FeatureSet is reused and its context is set to this object on
                // every later access. The first access builds the set with this object and returns
                // before SetContext.
                if (!WormModule.RegisteredModules.Any(mod => mod is FeaturesModule))
                    return null;

                if (_features == null)
                    return _features = new FeatureSet(this);

                _features.SetContext(this);
                return _features;
            }
        }
        /// <summary>
        /// nazwa obiektu w Soneta.Business (np. "Kontrahent")
        /// </summary>
        public static string EnovaObjectName => Adapter.TableNameWithoutSchema;

        /// <summary>
        /// Explicit interface member that exposes the static table name through IEnovaObject
        /// instances.
        /// </summary>
        string IEnovaObject.EnovaObjectName => EnovaObjectName;

        public IFeatureSet NativeFeatures => _nativeFeatures ?? (_nativeFeatures = new EnovaFeatureSet(this));

        /// <summary>
        /// usuuwa z cache cechę obiektu
        /// </summary>
        /// <param name="featureName"></param>
        public void ClearCachedEnovaFeature(string featureName)
        {
            // The key combines Id, table name and feature name, and the entry is removed from the
            // EnovaFeature adapter cache only; this object's EnovaFeaturesCache keeps its entry.
            var key = EnovaFeature.GetId(Id, EnovaObjectName, featureName);
            DbObject<EnovaFeature>.Adapter.Cache.Remove(key);
        }

        /// <summary>
        /// Checks the local cache first. On a miss it reads the database value, with defaultValue
        /// as the fallback, and caches the result. A default returned once is therefore returned
        /// again to later calls, even if they pass a different default.
        /// </summary>
        public TValue GetEnovaFeatureValue<TValue>(string featureName, TValue defaultValue = default)
        {
            if (TryGetCachedFeatureValue(featureName, out TValue val))
                return val;

            val = EnovaFeature.GetValue(Id, EnovaObjectName, featureName, defaultValue);
            EnovaFeaturesCache[featureName] = val;
            return val;
        }

        /// <summary>
        /// Not persisted: later GetEnovaFeatureValue calls return this value until Clear.
        /// </summary>
        public void SetEnovaFeatureValue<TValue>(string featureName, TValue value)
        {
            EnovaFeaturesCache[featureName] = value;
        }

        private bool TryGetCachedFeatureValue<TValue>(string featureName, out TValue value)
        {
            // Testing the field first avoids allocating the dictionary just to look something up.
            // The cast unboxes, so a value stored as int and read as long throws
            // InvalidCastException.
            if (_enovaFeatureCache != null && EnovaFeaturesCache.TryGetValue(featureName, out object val))
            {
                value = (TValue)val;
                return true;
            }

            value = default;
            return false;
        }

        public override void Clear()
        {
            base.Clear();
            _features = null;
            _enovaFeatureCache = null;
        }

        /// <summary>
        /// zapisuje cechy
        /// </summary>
        /// <param name="row"></param>
        /// <param name="features"></param>
        protected void CommitFeatures(IRow row, Dictionary<string, object> features)
        {
            if (features == null)
                return;

            // Null values are skipped, so they never overwrite a stored feature.
            foreach (var feature in features.Where(f => f.Value != null))
            {
                ClearCachedEnovaFeature(feature.Key); // wyczyść cache, bo będzie przypisanie wartości na bazie (sonetowej)

                var definition = row.Features.Definitions[feature.Key, true];

                // Historical features get the value converted to HistoryFeatureType and written
                // under the current database time. Other features get it converted to FeatureType
                // and assigned directly.
                if (definition.History)
                {
                    var val = TypeHelper.ChangeType(feature.Value, definition.HistoryFeatureType);
                    row.Features.GetHistory(feature.Key)[Factory.DbNow] = val;
                }
                else
                {
                    var val = TypeHelper.ChangeType(feature.Value, definition.FeatureType);
                    row.Features[feature.Key] = val;
                }
            }
        }

        /// <summary>
        /// Zapisuje tylko cechy obiektu (update)
        /// </summary>
        /// <param name="credential"></param>
        /// <param name="getRow">funkja pobierające obiekt z bazy sonetowej</param>
        /// <param name="features">cechy</param>
        public Result SaveFeaturesOnly(SessionCredential credential, Func<EnovaContext, IRow> getRow,
            Dictionary<string, object> features = null)
        {
            var result = new Result();

            // A new object has no enova row yet, so an error is returned without opening a
            // context.
            if (IsNew)
                return result.AddError($"Nie można zapisać cech dla nowego {EnovaObjectName.ToLower()}");

            try
            {
                using (var context = new EnovaContext(credential))
                {
                    // getRow must return the row from this same context, because context.Save only
                    // persists changes made through that context.
                    CommitFeatures(getRow(context), features);
                    context.Save();
                }

                // Reload runs after the context is disposed, so the object reflects the saved
                // state. Any exception, including one from getRow, ends up in the result instead
                // of propagating.
                Reload(true);
            }
            catch (Exception e)
            {
                result.AddError(e);
            }

            return result;
        }
    }
}
