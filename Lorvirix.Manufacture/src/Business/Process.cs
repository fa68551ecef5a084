/*
 * Proces (operation) of the routing: where it runs, how its quantity and time are registered,
 * how far its quantity may exceed the order and the features registered with it.
 */
using System.Collections.Generic;
using System.Linq;
using Worm;
using Worm.Features;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("Process")]
    public class Process : ManufactureObject<Process>
    {
        private WorkCenter _workCenter;
        private DbSet<Norm> _norms;

        [DbField(50, FieldFlags.Indexed)]
        public string Shortcut { get; set; }

        [DbField(255)]
        public string Name { get; set; }

        [DbField]
        public int WorkCenterId { get; set; }

        [DbField]
        public QuanityMethodType QuanityMethod { get; set; }

        [DbField]
        public TimeRegistrationMethod TimeLogging { get; set; }

        /// <summary>
        /// Whether the quantity registered may exceed the work order's quantity.
        /// </summary>
        [DbField]
        public ChoiceOption WoQtyExceed { get; set; }

        /// <summary>
        /// Whether the quantity registered may exceed the quantity of the previous process.
        /// </summary>
        [DbField]
        public ChoiceOption PrevRpQtyExceed { get; set; }

        /// <summary>
        /// Registering work on the process issues (RW) its input materials at once.
        /// </summary>
        [DbField]
        public bool AutomaticallyIssueRw { get; set; }

        public WorkCenter WorkCenter
        {
            get => _workCenter ?? (_workCenter = DbObject<WorkCenter>.Get(WorkCenterId));
            set { WorkCenterId = value?.Id ?? ZeroId; _workCenter = value; }
        }

        /// <summary>
        /// The machines that may do the process, by priority.
        /// </summary>
        public DbSet<Norm> Norms => _norms ?? (_norms = IsNew ? new DbSet<Norm>() : DbObject<Norm>.Where(n => n.ProcessId == Id).OrderBy(n => n.Priority).Load());

        /// <summary>
        /// The work centers whose machines may do the process: its own and those of its norms.
        /// </summary>
        public List<WorkCenter> WorkCenters
        {
            get
            {
                var ids = Norms.Select(n => n.Machine?.WorkCenterId ?? ZeroId).Concat(new[] { WorkCenterId })
                    .Where(id => id != ZeroId).Distinct().ToArray();
                return ids.Any() ? DbObject<WorkCenter>.WhereIn(wc => wc.Id, ids).Load().ToList() : new List<WorkCenter>();
            }
        }

        /// <summary>
        /// Work order labor features registered with the process.
        /// </summary>
        public IEnumerable<FeatureDef> VisibleLaborFeatures => GetVisibleFeatures(typeof(WorkOrderLabor));

        /// <summary>
        /// Time sheet features registered with the process.
        /// </summary>
        public IEnumerable<FeatureDef> VisibleProcessFeatures => GetVisibleFeatures(typeof(TimeSheet));

        private IEnumerable<FeatureDef> GetVisibleFeatures(System.Type objectType)
        {
            if (IsNew)
                return Enumerable.Empty<FeatureDef>();
            var defIds = DbObject<ProcessFeatureDef>.Where(pfd => pfd.ProcessId == Id).Load().Select(pfd => pfd.FeatureDefId).ToArray();
            if (!defIds.Any())
                return Enumerable.Empty<FeatureDef>();
            var typeName = TypeResolver.ResolveName(objectType);
            return DbObject<FeatureDef>.WhereIn(fd => fd.Id, defIds).Load().Where(fd => fd.ObjectTypeName == typeName).ToArray();
        }

        public override void Clear()
        {
            base.Clear();
            _workCenter = null;
            _norms = null;
        }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
