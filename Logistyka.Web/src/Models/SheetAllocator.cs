/*
 * Records one employee's work on a process as an EmployeeTimeSheet line under a new manufacturing
 * TimeSheet. StartLabor builds the line with quantity 1 and saves it. FinishLabor finds the line
 * again, fills its dates, quantity, cost, features and machine, and saves it with its parent.
 * Sheet is a typed view of the base field _labor, so the base steps and this class share one
 * object.
 */
using System.Linq;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.Models
{
    public sealed class SheetAllocator : EmployeeAllocator
    {
        public SheetAllocator(TimeSheetData timeSheet) : base(timeSheet)
        {
            Sheet = _labor as EmployeeTimeSheet;
        }

        private EmployeeTimeSheet Sheet { get => _labor as EmployeeTimeSheet; set => _labor = value; }

        internal override Result StartLabor(Employee employee)
        {
            base.StartLabor(null);

            var process = _timeSheet.Process;
            Sheet = new EmployeeTimeSheet
            {
                Employee = employee,
                Quantity = 1,
                Process = process,
                WorkCenter = process.WorkCenter,
                Shift = GetShiftShortcut(),
                Description = DeviceConfig.Current.Name,
                StartDate = _timeSheet.StartDate.Value,
                Machine = _timeSheet.Machine
            };

            // A process norm overrides the session's machine here, but FinishLabor sets it back
            // from the session.
            var norm = process.Norms.FirstOrDefault();
            if (norm != null)
            {
                Sheet.Machine = norm.Machine;
            }

            var ts = CreateTimeSheet();
            ts.EmployeeTimeSheets.Add(Sheet);
            return ts.Save();
        }

        internal override Result FinishLabor(Employee employee)
        {
            // If the held line is missing or belongs to another employee, that employee's
            // unfinished line for the same process is loaded instead.
            if (Sheet == null || Sheet.EmployeeId != employee.Id)
            {
                Sheet = employee.UnfinishedSheets().Where(l => l.ProcessId == _timeSheet.ProcessId).Get();
            }
            SetLaborDates();
            SetOperationQty();
            SetCost(employee);
            SetFeatures();
            Sheet.Machine = _timeSheet.Machine;
            return Sheet.Save().Append(Sheet.TimeSheet.Save());
        }

        protected override void SetLaborDates()
        {
            base.SetLaborDates();

            var sheet = Sheet;
            var timeSheet = Sheet.TimeSheet;
            // The duration goes to both the line and its parent TimeSheet, so 08:00 to 09:30 gives
            // 1:30 on each.
            sheet.LaborTime = timeSheet.LaborTime = Sheet.FinishDate.Value - Sheet.StartDate;
            if (!_timeSheet.FinishDate.HasValue)
            {
                _timeSheet.FinishDate = Sheet.FinishDate;
            }
        }

        protected override void SetCost(Employee employee)
        {
            _labor.Cost = GetCost(Sheet, employee);
        }

        private Lorvirix.Manufacture.Business.TimeSheet CreateTimeSheet()
        {
            return new Lorvirix.Manufacture.Business.TimeSheet
            {
                Shift = GetShiftShortcut(),
                WorkCenter = _timeSheet.Process.WorkCenter
            };
        }

        private void SetFeatures()
        {
            foreach (var feature in _timeSheet.Features)
            {
                // Each session feature is copied onto the parent feature with the same definition
                // shortcut, and the set is saved once afterwards.
                Sheet.TimeSheet.Features[feature.ProcessFeatureDef.FeatureDef.Shortcut].SetValue(feature.Value);
            }
            Sheet.TimeSheet.Features.Save();
        }
    }
}
