/*
 * A feature registered with the work on a process, and whether it must be given.
 */
using Worm;
using Worm.Features;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("ProcessFeatureDef")]
    public class ProcessFeatureDef : ManufactureObject<ProcessFeatureDef>
    {
        private FeatureDef _featureDef;

        /// <summary>
        /// Indexed because Process.GetVisibleFeatures loads these rows by process id.
        /// </summary>
        [DbField(FieldFlags.Indexed)]
        public int ProcessId { get; set; }

        /// <summary>
        /// Process keeps only feature definitions whose object type matches labor or time sheet.
        /// </summary>
        [DbField]
        public int FeatureDefId { get; set; }

        /// <summary>
        /// Marks the feature as one that must be given when work is registered.
        /// </summary>
        [DbField]
        public bool Required { get; set; }

        public FeatureDef FeatureDef
        {
            get => _featureDef ?? (_featureDef = DbObject<FeatureDef>.Get(FeatureDefId));
            set { FeatureDefId = value?.Id ?? ZeroId; _featureDef = value; }
        }

        public override void Clear()
        {
            base.Clear();
            _featureDef = null;
        }
    }
}
