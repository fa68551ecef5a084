/*
 * Czas pracy pracownika on a process outside work orders: his part of a time sheet.
 */
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("EmployeeTimeSheet")]
    public class EmployeeTimeSheet : LaborBase<EmployeeTimeSheet>
    {
        /// <summary>
        /// Cached objects, each loaded on the first read from its id and dropped by Clear.
        /// </summary>
        private TimeSheet _timeSheet;
        private Process _process;
        private WorkCenter _workCenter;

        [DbField(FieldFlags.Indexed)]
        public int TimeSheetId { get; set; }

        [DbField]
        public int ProcessId { get; set; }

        public TimeSheet TimeSheet
        {
            get => _timeSheet ?? (_timeSheet = DbObject<TimeSheet>.Get(TimeSheetId));
            set { TimeSheetId = value?.Id ?? ZeroId; _timeSheet = value; }
        }

        public Process Process
        {
            get => _process ?? (_process = DbObject<Process>.Get(ProcessId));
            set { ProcessId = value?.Id ?? ZeroId; _process = value; }
        }

        /// <summary>
        /// Reads and sets the inherited WorkCenterId, so the cached work center follows that id;
        /// setting null stores zero.
        /// </summary>
        public WorkCenter WorkCenter
        {
            get => _workCenter ?? (_workCenter = DbObject<WorkCenter>.Get(WorkCenterId));
            set { WorkCenterId = value?.Id ?? ZeroId; _workCenter = value; }
        }

        /// <summary>
        /// Runs the base clear first, then drops the three cached objects, so the next reads load
        /// them again from their ids.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _timeSheet = null;
            _process = null;
            _workCenter = null;
        }
    }
}
