/*
 * Karta pracy: work of a crew on a process outside work orders, with each employee's part.
 */
using System;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    // saved even when unchanged: employees who join it later are saved with it
    [DbTable("TimeSheet", TableFlags.SaveUnchanged)]
    public class TimeSheet : ManufactureObject<TimeSheet>
    {
        /// <summary>
        /// Lazy caches filled by the Process, WorkCenter and EmployeeTimeSheets getters and reset
        /// by Clear.
        /// </summary>
        private Process _process;
        private WorkCenter _workCenter;
        private DbSet<EmployeeTimeSheet> _employeeTimeSheets;

        [DbField]
        public int ProcessId { get; set; }

        [DbField]
        public int WorkCenterId { get; set; }

        [DbField]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Null while no finish is recorded.
        /// </summary>
        [DbField(FieldFlags.Nullable)]
        public DateTime? FinishDate { get; set; }

        [DbField]
        public TimeSpan LaborTime { get; set; }

        [DbField(20)]
        public string Shift { get; set; }

        public Process Process
        {
            get => _process ?? (_process = DbObject<Process>.Get(ProcessId));
            set { ProcessId = value?.Id ?? ZeroId; _process = value; }
        }

        public WorkCenter WorkCenter
        {
            get => _workCenter ?? (_workCenter = DbObject<WorkCenter>.Get(WorkCenterId));
            set { WorkCenterId = value?.Id ?? ZeroId; _workCenter = value; }
        }

        /// <summary>
        /// Loaded once and cached. A new sheet gets an empty set, because it has no Id to query by
        /// yet.
        /// </summary>
        public DbSet<EmployeeTimeSheet> EmployeeTimeSheets => _employeeTimeSheets ?? (_employeeTimeSheets = IsNew
            ? new DbSet<EmployeeTimeSheet>()
            : DbObject<EmployeeTimeSheet>.Where(s => s.TimeSheetId == Id).Load());

        public override void Clear()
        {
            base.Clear();
            _process = null;
            _workCenter = null;
            _employeeTimeSheets = null;
        }

        /// <summary>
        /// Runs after the sheet's own save, so a new sheet has an Id to stamp on its employee
        /// entries. Nothing happens unless EmployeeTimeSheets was read. Each entry's save result is
        /// appended, and a failure does not stop the remaining entries.
        /// </summary>
        protected override void OnAfterSave(Result result)
        {
            base.OnAfterSave(result);
            if (_employeeTimeSheets == null)
                return;
            foreach (var sheet in _employeeTimeSheets)
            {
                sheet.TimeSheetId = Id;
                result.Append(sheet.Save());
            }
        }
    }
}
