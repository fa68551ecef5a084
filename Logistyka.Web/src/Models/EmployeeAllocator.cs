/*
 * Turns a filled-in time sheet into a labor record with dates, quantities and a cost.
 * RegisterLabor is the one-shot path: StartLabor and then FinishLabor. Subclasses create the
 * record in _labor and implement FinishLabor and SetCost. The base class supplies how start and
 * finish dates follow the process's time-logging method, how good and scrap quantities are
 * derived, and the shift-based cost formula. Shift lookups key off the time sheet's start time, or
 * the database clock when there is none.
 */
using System;
using System.Linq;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Business;
using Worm;
using Employee = Lorvirix.Manufacture.Business.Employee;

namespace Logistyka.Web.Models
{
    public abstract class EmployeeAllocator
    {
        protected readonly TimeSheetData _timeSheet;
        protected IManufactureLabor _labor;
        private const int ShiftEndOvertimeMinutes = 15;
        private const decimal EmployeeOvertimeCostRate = 1.5m;
        private const int HoursPerShift = 8;

        internal abstract Result FinishLabor(Employee emp = null);
        protected abstract void SetCost(Employee employee);

        /// <summary>
        /// FinishLabor runs only if StartLabor succeeded. The returned Result carries the messages
        /// from both.
        /// </summary>
        public Result RegisterLabor(Employee emp)
        {
            Result result = new Result();
            result.Append(StartLabor(emp));
            if (result.Fail)
            {
                return result;
            }
            result.Append(FinishLabor(emp));
            return result;
        }

        /// <summary>
        /// The start date is set back from the database clock by LaborTime minutes. It is always
        /// recomputed under FFT logging, and otherwise only when missing. For example, LaborTime 30
        /// at 10:00 gives 09:30. The emp argument is not used here.
        /// </summary>
        internal virtual Result StartLabor(Employee emp = null)
        {
            if (!_timeSheet.StartDate.HasValue || _timeSheet.Process.TimeLogging == TimeRegistrationMethod.FFT)
            {
                _timeSheet.StartDate = CommonExtensions.GetDbNow().AddMinutes((double)(-_timeSheet.LaborTime));
            }
            return new Result();
        }

        /// <summary>
        /// _labor must implement IEmployeeLabor. Balanced logging requires the time sheet's
        /// FinishDate to be set. Balanced and Continuous give zero-length labor, because start and
        /// finish are equal. FFT changes only the finish date.
        /// </summary>
        protected virtual void SetLaborDates()
        {
            switch (_timeSheet.Process.TimeLogging)
            {
                case TimeRegistrationMethod.Balanced:
                    ((IEmployeeLabor)_labor).FinishDate = ((IEmployeeLabor)_labor).StartDate = _timeSheet.FinishDate.Value;
                    break;
                case TimeRegistrationMethod.Continuous:
                    ((IEmployeeLabor)_labor).FinishDate = (((IEmployeeLabor)_labor).StartDate = CommonExtensions.GetDbNow());
                    break;
                case TimeRegistrationMethod.FFT:
                    ((IEmployeeLabor)_labor).FinishDate = CommonExtensions.GetDbNow();
                    break;
                default:
                    ((IEmployeeLabor)_labor).FinishDate = _timeSheet.FinishDate ?? CommonExtensions.GetDbNow();
                    break;
            }
        }

        /// <summary>
        /// Under the GoodScrap method, scrap is whatever was taken but not good. For example, 100
        /// taken and 95 good gives 5.
        /// </summary>
        protected virtual void SetOperationQty()
        {
            _labor.Quantity = _timeSheet.GoodQty;
            if (_timeSheet.Process.QuanityMethod == QuanityMethodType.GoodScrap)
            {
                _timeSheet.ScrapQty = _timeSheet.TakenQty - _timeSheet.GoodQty;
            }
            _labor.ScrapQty = GetScrapQty();
        }

        /// <summary>
        /// The ScrapReason method sums the per-reason quantities that have a value, so empty
        /// reasons count as 0. Other methods use the sheet's ScrapQty directly.
        /// </summary>
        internal decimal GetScrapQty()
        {
            if (_timeSheet.Process.QuanityMethod != QuanityMethodType.ScrapReason)
            {
                return _timeSheet.ScrapQty;
            }
            return _timeSheet.Scraps.Where((ScrapReason sc) => sc.Quantity.HasValue).Sum((ScrapReason sc) => sc.Quantity.Value);
        }

        protected EmployeeAllocator(TimeSheetData timeSheet)
        {
            _timeSheet = timeSheet;
        }

        /// <summary>
        /// Without a finish date the cost is 0, so dates must be set before this runs. Up to the
        /// shift end plus 15 minutes, the cost is actual hours times the rate, read from the
        /// labor's own employee. Past it, the cost is 8 hours plus overtime at 1.5. For example,
        /// rate 20 and 30 minutes late gives 160 + 15 = 175.
        /// </summary>
        protected decimal GetCost<T>(T labor, Employee employee) where T : LaborBase<T>, new()
        {
            if (!((IEmployeeLabor)labor).FinishDate.HasValue)
            {
                return 0m;
            }
            DateTime shiftEnd = GetShiftEnd();
            TimeSpan? timeSpan = ((IEmployeeLabor)labor).FinishDate - shiftEnd;
            decimal num = (decimal)timeSpan.Value.TotalHours;
            decimal cost = labor.Employee.Cost;
            if (num < 0m)
            {
                return (decimal)labor.LaborTime.TotalHours * cost;
            }
            return 8m * cost + num * cost * 1.5m;
        }

        private DateTime GetShiftEnd()
        {
            string shift = GetShiftShortcut();
            EmployeeShift employeeShift = DbObject<EmployeeShift>.Get((EmployeeShift es) => es.Shortcut == shift);
            // The shift end is placed on the day the labor started, or the next day when the
            // shift ends after midnight.
            DateTime anchor = _timeSheet.StartDate ?? Factory.DbNow;
            // For example, a shift ending at 06:00 for labor started at 22:00 ends at 06:00 the
            // next day. The 15-minute grace then makes it 06:15.
            TimeSpan end = TimeSpan.Parse(employeeShift.End);
            DateTime shiftEnd = anchor.Date.Add(end);
            if (end < anchor.TimeOfDay)
            {
                shiftEnd = shiftEnd.AddDays(1.0);
            }
            return shiftEnd.AddMinutes(15.0);
        }

        protected string GetShiftShortcut()
        {
            EmployeeShift shift = GetShift();
            return shift.Shortcut;
        }

        /// <summary>
        /// Chooses the shift by the time of day the labor started. It falls back to the current
        /// database time when no start is known.
        /// </summary>
        protected EmployeeShift GetShift()
        {
            if (!_timeSheet.StartDate.HasValue)
            {
                return GetCurrentShift();
            }
            return BaseLaborData.GetShift(_timeSheet.StartDate.Value.TimeOfDay);
        }

        private EmployeeShift GetCurrentShift()
        {
            return BaseLaborData.GetShift(Factory.DbNow.TimeOfDay);
        }
    }
}
