/*
 * Labor time for one employee, copied from a time sheet's minutes and its start and finish dates.
 * The employee is kept as an ID for form binding and is loaded only when EmployeeName is read.
 */
namespace Logistyka.Web.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.Web.Mvc;
    using Lorvirix.Manufacture.Business;
    using Worm;

    public class EmployeeTime : LaborTimeBase
    {
        private Employee employee;

        public EmployeeTime()
        {
        }

        public EmployeeTime(Employee employee, TimeSheetData timeSheet)
        {
            this.Employee = employee;
            this.LaborTime = timeSheet.LaborTime;
            this.StartDate = timeSheet.StartDate;
            this.FinishDate = timeSheet.FinishDate;
        }

        private Employee Employee
        {
            get 
            {
                return employee ?? (employee = DbObject<Employee>.Get(EmployeeId));
            }
            set
            {
                employee = value;
                // Keeps the ID and the cached employee in step; null sets the ID to ZeroId.
                this.EmployeeId = value != null ? value.Id : DbObject.ZeroId;
            }
        }

        [HiddenInput]
        public string EmployeeName
        {
            // Null when no employee is set or none can be loaded.
            get { return Employee?.EmployeeName; }
        }

        [HiddenInput]
        public int EmployeeId { get; set; }
    }
}
