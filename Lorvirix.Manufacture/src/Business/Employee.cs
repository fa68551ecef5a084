/*
 * Pracownik produkcji: his cards, hourly cost, state and roles (supervisor, technician), and the
 * work he has started and not finished.
 */
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("Employee")]
    public class Employee : ManufactureObject<Employee>
    {
        [DbField(50, FieldFlags.Indexed)]
        public string Shortcut { get; set; }

        [DbField(100)]
        public string FirstName { get; set; }

        [DbField(100)]
        public string LastName { get; set; }

        [DbField(50)]
        public string Keycard1 { get; set; }

        [DbField(50)]
        public string Keycard2 { get; set; }

        /// <summary>
        /// Cost of an hour of work.
        /// </summary>
        [DbField(18, 4)]
        public decimal Cost { get; set; }

        [DbField]
        public EmployeeState State { get; set; }

        [DbField]
        public bool Supervisor { get; set; }

        [DbField]
        public bool Technician { get; set; }

        public string EmployeeName => string.IsNullOrWhiteSpace(FirstName) ? LastName : FirstName + " " + LastName;

        public bool IsSupervisor()
        {
            return Supervisor;
        }

        public bool IsTech()
        {
            return Technician;
        }

        /// <summary>
        /// Work on work order operations that the employee started and did not finish.
        /// </summary>
        public DbObjectSelector<EmployeeLabor> UnfinishedLabors()
        {
            var id = Id;
            return DbObject<EmployeeLabor>.Where(l => l.EmployeeId == id && l.FinishDate == null);
        }

        /// <summary>
        /// Work on processes outside work orders that the employee started and did not finish.
        /// </summary>
        public DbObjectSelector<EmployeeTimeSheet> UnfinishedSheets()
        {
            var id = Id;
            return DbObject<EmployeeTimeSheet>.Where(s => s.EmployeeId == id && s.FinishDate == null);
        }

        public override string ToString()
        {
            return EmployeeName;
        }
    }
}
