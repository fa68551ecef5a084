/*
 * A quantity of a work order line's product loaded on a stand (rack); dumped when the stand is
 * emptied.
 */
using System;
using System.Linq;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// Each row is one load; Stand.Move lowers its Quantity and marks it dumped at zero.
    /// </summary>
    [DbTable("StandOperation")]
    public class StandOperation : ManufactureObject<StandOperation>
    {
        /// <summary>
        /// Cached on first read of Target and reset by Clear, like _workOrderLine.
        /// </summary>
        private Stand _target;
        private WorkOrderLine _workOrderLine;

        [DbField(FieldFlags.Indexed)]
        public int StandId { get; set; }

        [DbField(FieldFlags.Indexed)]
        public int WorkOrderLineId { get; set; }

        [DbField]
        public double Quantity { get; set; }

        [DbField]
        public DateTime Date { get; set; }

        [DbField]
        public bool IsDumped { get; set; }

        /// <summary>
        /// Loads the stand by StandId once; the setter keeps id and cache together and maps null to
        /// ZeroId.
        /// </summary>
        public Stand Target
        {
            get => _target ?? (_target = DbObject<Stand>.Get(StandId));
            set { StandId = value?.Id ?? ZeroId; _target = value; }
        }

        public WorkOrderLine WorkOrderLine
        {
            get => _workOrderLine ?? (_workOrderLine = DbObject<WorkOrderLine>.Get(WorkOrderLineId));
            set { WorkOrderLineId = value?.Id ?? ZeroId; _workOrderLine = value; }
        }

        /// <summary>
        /// Null-propagating, so this is null when the work order line is not found.
        /// </summary>
        public SalesOrderLine SalesOrderLine => WorkOrderLine?.SalesOrderLine;

        /// <summary>
        /// Empties the stand: its loads are dumped and its links to work order lines removed.
        /// </summary>
        public static Result Dump(Stand stand)
        {
            var result = new Result();
            // A null or unsaved stand is refused before anything changes.
            if (stand == null || stand.IsNew)
                return result.AddError("Nie wskazano stojaka.");
            var standId = stand.Id;
            // Only loads not yet dumped are marked. Each is saved on its own and its result
            // appended, so a failed save does not stop the others. Quantity is left as it was.
            foreach (var operation in DbObject<StandOperation>.Where(o => o.StandId == standId && !o.IsDumped).Load())
            {
                operation.IsDumped = true;
                result.Append(operation.Save());
            }
            // The stand's links to work order lines are deleted after the loads, whether or not
            // every save succeeded.
            result.Append(stand.ParentLinks.Delete());
            return result;
        }

        /// <summary>
        /// Clears both cached objects, so they are reloaded from their ids on the next read.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _target = null;
            _workOrderLine = null;
        }
    }
}
