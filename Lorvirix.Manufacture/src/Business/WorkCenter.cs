/*
 * Gniazdo produkcyjne: a group of machines.
 */
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("WorkCenter")]
    public class WorkCenter : ManufactureObject<WorkCenter>
    {
        private DbSet<Machine> _machines;

        [DbField(50, FieldFlags.Indexed)]
        public string Shortcut { get; set; }

        [DbField(255)]
        public string Name { get; set; }

        [DbField]
        public WorkCenterStates State { get; set; }

        /// <summary>
        /// Ordered by Shortcut and cached until Clear; a new work center gets an empty set without
        /// a query.
        /// </summary>
        public DbSet<Machine> Machines => _machines ?? (_machines = IsNew ? new DbSet<Machine>() : DbObject<Machine>.Where(m => m.WorkCenterId == Id).OrderBy(m => m.Shortcut).Load());

        /// <summary>
        /// Drops the cached machines so the next read queries them again.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _machines = null;
        }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
