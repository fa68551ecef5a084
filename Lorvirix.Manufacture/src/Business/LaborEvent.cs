/*
 * An event (stoppage, machine crash) registered during work at a work center or machine.
 */
using System;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("LaborEvent")]
    public class LaborEvent : ManufactureObject<LaborEvent>
    {
        /// <summary>
        /// Caches for WorkCenter and Machine; Clear empties both.
        /// </summary>
        private WorkCenter _workCenter;
        private Machine _machine;

        [DbField]
        public int WorkOrderLaborId { get; set; }

        [DbField]
        public int EventId { get; set; }

        [DbField]
        public int WorkCenterId { get; set; }

        /// <summary>
        /// Nullable, unlike WorkCenterId, so an event may be tied to a work center with no machine.
        /// </summary>
        [DbField(FieldFlags.Nullable)]
        public int? MachineId { get; set; }

        [DbField(50)]
        public string Shortcut { get; set; }

        [DbField(255)]
        public string Name { get; set; }

        [DbField(1000)]
        public string Reason { get; set; }

        [DbField(1000)]
        public string Description { get; set; }

        [DbField(20)]
        public string Shift { get; set; }

        [DbField(FieldFlags.Nullable)]
        public DateTime? CreatedDate { get; set; }

        [DbField]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Not nullable and never set here, so it keeps its default until a caller fills it.
        /// </summary>
        [DbField]
        public DateTime FinishDate { get; set; }

        [DbField(FieldFlags.Nullable)]
        public TimeSpan? EventTime { get; set; }

        public WorkCenter WorkCenter
        {
            get => _workCenter ?? (_workCenter = DbObject<WorkCenter>.Get(WorkCenterId));
            set { WorkCenterId = value?.Id ?? ZeroId; _workCenter = value; }
        }

        public Machine Machine
        {
            get => _machine ?? (_machine = DbObject<Machine>.Get(MachineId));
            // A null machine stores null in MachineId rather than ZeroId.
            set { MachineId = value?.Id; _machine = value; }
        }

        public override void Clear()
        {
            base.Clear();
            _workCenter = null;
            _machine = null;
        }

        /// <summary>
        /// The order matters: CreatedDate is filled first so that StartDate can copy it, which
        /// makes CreatedDate.Value below safe for new events.
        /// </summary>
        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            // Only new events get Factory.DbNow, so saving an existing event never moves its
            // CreatedDate; for example, a new event saved at 10:15 with no dates gets 10:15 as
            // both CreatedDate and StartDate.
            if (IsNew && CreatedDate == null)
                CreatedDate = Factory.DbNow;
            // a reported event starts when it is created (the machine state board reads it so)
            if (IsNew && StartDate == default(DateTime))
                StartDate = CreatedDate.Value;
        }
    }
}
