/*
 * Work of one employee (on a work order operation or on a process), from its start to its finish,
 * in a shift, at a machine, with its quantities and cost.
 */
using System;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// T is the concrete labor class itself, so DbObject&lt;T&gt; loads and saves rows of that
    /// class.
    /// </summary>
    public abstract class LaborBase<T> : ManufactureObject<T>, IEmployeeLabor, IManufactureLabor where T : LaborBase<T>, new()
    {
        /// <summary>
        /// Caches for Employee and Machine; Clear empties both.
        /// </summary>
        private Employee _employee;
        private Machine _machine;

        [DbField(FieldFlags.Indexed)]
        public int EmployeeId { get; set; }

        [DbField]
        public int MachineId { get; set; }

        /// <summary>
        /// Follows the machine when Machine is set; setting MachineId alone leaves it as it was.
        /// </summary>
        [DbField]
        public int WorkCenterId { get; set; }

        [DbField]
        public DateTime StartDate { get; set; }

        [DbField(FieldFlags.Nullable)]
        public DateTime? FinishDate { get; set; }

        [DbField]
        public TimeSpan LaborTime { get; set; }

        [DbField(18, 4)]
        public decimal Quantity { get; set; }

        [DbField(18, 4)]
        public decimal ScrapQty { get; set; }

        [DbField(18, 4)]
        public decimal Cost { get; set; }

        [DbField(20)]
        public string Shift { get; set; }

        [DbField(255)]
        public string Description { get; set; }

        public Employee Employee
        {
            get => _employee ?? (_employee = DbObject<Employee>.Get(EmployeeId));
            set { EmployeeId = value?.Id ?? ZeroId; _employee = value; }
        }

        public Machine Machine
        {
            get => _machine ?? (_machine = DbObject<Machine>.Get(MachineId));
            set
            {
                // A null machine sets ZeroId and keeps the old WorkCenterId.
                MachineId = value?.Id ?? ZeroId;
                _machine = value;
                if (value != null)
                    WorkCenterId = value.WorkCenterId;
            }
        }

        /// <summary>
        /// Work without a FinishDate is still going on.
        /// </summary>
        public bool IsFinished => FinishDate.HasValue;

        public override void Clear()
        {
            base.Clear();
            _employee = null;
            _machine = null;
        }

        /// <summary>
        /// Both checks run even when the first fails, so one result may carry two errors.
        /// </summary>
        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            if (EmployeeId == ZeroId)
                result.AddError(nameof(Employee), "Praca musi mieć pracownika.");
            // Equal dates pass and open work has nothing to compare; for example, start 8:00 and
            // finish 7:30 adds the error.
            if (FinishDate.HasValue && FinishDate.Value < StartDate)
                result.AddError(nameof(FinishDate), "Data zakończenia pracy jest wcześniejsza niż data rozpoczęcia.");
        }
    }
}
