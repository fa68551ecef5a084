/*
 * Work of an employee registered on a package (its employee labor) at a work center.
 */
using System;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("PackageIssue")]
    public class PackageIssue : ManufactureObject<PackageIssue>
    {
        private Package _package;
        private Employee _employee;
        private EmployeeLabor _employeLabor;

        [DbField(FieldFlags.Indexed)]
        public int PackageId { get; set; }

        /// <summary>
        /// Indexed because Load finds an employee's issues by it.
        /// </summary>
        [DbField(FieldFlags.Indexed)]
        public int EmployeeId { get; set; }

        /// <summary>
        /// The EmployeeLabor that Package.Issue creates together with this issue.
        /// </summary>
        [DbField]
        public int EmployeeLaborId { get; set; }

        /// <summary>
        /// Taken from the routing line's work center when Package.Issue runs.
        /// </summary>
        [DbField]
        public int WorkCenterId { get; set; }

        [DbField]
        public DateTime IssueDate { get; set; }

        public Package Package
        {
            get => _package ?? (_package = DbObject<Package>.Get(PackageId));
            set { PackageId = value?.Id ?? ZeroId; _package = value; }
        }

        public Employee Employee
        {
            get => _employee ?? (_employee = DbObject<Employee>.Get(EmployeeId));
            set { EmployeeId = value?.Id ?? ZeroId; _employee = value; }
        }

        public EmployeeLabor EmployeLabor
        {
            get => _employeLabor ?? (_employeLabor = DbObject<EmployeeLabor>.Get(EmployeeLaborId));
            set { EmployeeLaborId = value?.Id ?? ZeroId; _employeLabor = value; }
        }

        /// <summary>
        /// The work of the employee registered on packages on the day of the date.
        /// </summary>
        public static DbSet<PackageIssue> Load(Employee employee, DateTime date)
        {
            // A null employee gives an empty set and no query.
            if (employee == null)
                return new DbSet<PackageIssue>();
            var employeeId = employee.Id;
            var from = date.Date;
            // The range is half-open: a date at 14:30 covers from that day's midnight up to, but
            // not including, the next midnight, so each issue falls into exactly one day.
            var to = from.AddDays(1);
            return DbObject<PackageIssue>.Where(i => i.EmployeeId == employeeId && i.IssueDate >= from && i.IssueDate < to).Load();
        }

        /// <summary>
        /// Drops the cached package, employee and labor so that later reads load them again from
        /// their ids.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _package = null;
            _employee = null;
            _employeLabor = null;
        }
    }
}
