/*
 * Maszyna of a work center.
 */
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("Machine")]
    public class Machine : ManufactureObject<Machine>
    {
        private WorkCenter _workCenter;

        /// <summary>
        /// Indexed for lookup and also used as the display text by ToString.
        /// </summary>
        [DbField(50, FieldFlags.Indexed)]
        public string Shortcut { get; set; }

        [DbField(255)]
        public string Name { get; set; }

        [DbField]
        public int WorkCenterId { get; set; }

        /// <summary>
        /// Enabled and Active share value 0, so both read back as the same state.
        /// </summary>
        [DbField]
        public MachineState State { get; set; }

        public WorkCenter WorkCenter
        {
            get => _workCenter ?? (_workCenter = DbObject<WorkCenter>.Get(WorkCenterId));
            // A null work center sets ZeroId.
            set { WorkCenterId = value?.Id ?? ZeroId; _workCenter = value; }
        }

        public override void Clear()
        {
            base.Clear();
            // Dropping the cache makes WorkCenter load again from WorkCenterId.
            _workCenter = null;
        }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
