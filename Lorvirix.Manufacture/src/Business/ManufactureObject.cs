/*
 * Base of the manufacturing entities: their features (Worm.Features) and the record lock that
 * another workstation may hold on them (Worm.Notification).
 */
using Worm;
using Worm.Features;
using Worm.Notification;

namespace Lorvirix.Manufacture.Business
{
    public abstract class ManufactureObject<T> : DbObject<T> where T : ManufactureObject<T>, new()
    {
        private FeatureSet _features;

        public FeatureSet Features => _features ?? (_features = new FeatureSet(this));

        public bool IsRemotelyLocked => !IsNew && Notifier.IsRemotelyLocked(this);

        /// <summary>
        /// Who holds the lock, as the notifier describes it; empty when the object is not locked.
        /// </summary>
        public string LockInfo
        {
            get
            {
                var remoteLock = IsNew ? null : Notifier.GetRemoteLock(this, false);
                if (remoteLock == null)
                    return string.Empty;
                return Notifier.NotificationInfo?.Invoke(remoteLock) ?? "Obiekt jest zablokowany na innym stanowisku";
            }
        }

        public override void Clear()
        {
            base.Clear();
            _features = null;
        }

        /// <summary>
        /// An unchanged object is not written again, but its changed features are.
        /// </summary>
        public override Result Save()
        {
            if (IsNew || IsChanged || _features == null || _features.Count == 0)
                return base.Save();
            foreach (var feature in _features)
                feature.ObjectId = Id;
            return _features.Save();
        }

        protected override void OnAfterSave(Result result)
        {
            base.OnAfterSave(result);
            if (_features != null && _features.Count > 0)
            {
                foreach (var feature in _features)
                    feature.ObjectId = Id;
                result.Append(_features.Save());
            }
        }
    }
}
