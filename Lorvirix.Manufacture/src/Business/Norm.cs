/*
 * Norma: a machine that may do a process, with its priority (lower first).
 */
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("Norm")]
    public class Norm : ManufactureObject<Norm>
    {
        private Machine _machine;
        private Process _process;

        /// <summary>
        /// Indexed because Process.Norms loads the norms of a process by this id.
        /// </summary>
        [DbField(FieldFlags.Indexed)]
        public int ProcessId { get; set; }

        [DbField]
        public int MachineId { get; set; }

        /// <summary>
        /// Process.Norms sorts ascending on this, so a norm with priority 1 comes before one with
        /// priority 2.
        /// </summary>
        [DbField]
        public int Priority { get; set; }

        public Machine Machine
        {
            // Loads the machine once and caches it; Clear drops the cache so the next read loads
            // it again from MachineId.
            get => _machine ?? (_machine = DbObject<Machine>.Get(MachineId));
            set { MachineId = value?.Id ?? ZeroId; _machine = value; }
        }

        public Process Process
        {
            get => _process ?? (_process = DbObject<Process>.Get(ProcessId));
            set { ProcessId = value?.Id ?? ZeroId; _process = value; }
        }

        public override void Clear()
        {
            base.Clear();
            _machine = null;
            _process = null;
        }
    }
}
