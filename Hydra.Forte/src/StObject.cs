/*
 * Gives stored objects a Shortcut field used as a lookup key, with static helpers that find or
 * create an object by it, a lazily built feature container, and Shortcut as its text form. Clear
 * drops the container, so the next access to Features builds a fresh one.
 */
using System;
using System.Linq;
using Worm;

namespace Hydra.Forte
{
    public abstract class StObject<T> : StGuidedObject<T>, Worm.Features.IFeaturable where T : StObject<T>, new()
    {
        [DbField("Shortcut")]
        public string Shortcut { set; get; }

        public static T Get(string shortcut)
        {
            var query = from a in All<T>() where a.Shortcut == shortcut select a;
            // FirstOrDefault gives null when no object has this shortcut; if several share it, the
            // first one the query yields wins.
            return query.FirstOrDefault();
        }

        public static T GetOrCreate(string shortcut)
        {
            var query = from a in All<T>() where a.Shortcut == shortcut select a;
            var o = query.FirstOrDefault();
            if (o == null)
            {
                o = new T();
                o.Shortcut = shortcut;
            }
            return o;
        }

        #region Features
        [NonSerialized]
        private Worm.Features.FeatureSet _features;

        /// <summary>
        /// Object features container.
        /// </summary>
        public Worm.Features.FeatureSet Features
        {
            get
            {
                if (_features == null) _features = new Worm.Features.FeatureSet(this);
                // The context is set again on every access, not only on creation, so the container
                // always points at this object.
                _features.SetContext(this);
                return _features;
            }
        }
        #endregion

        /// <summary>
        /// Clears the object by releasing its reference to entities.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _features = null;
        }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
