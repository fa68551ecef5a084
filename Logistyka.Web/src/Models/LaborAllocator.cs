/*
 * Records an employee's work on a routing line as an EmployeeLabor under one lazily built
 * WorkOrderLabor. StartLabor creates and saves both. FinishLabor finds the employee's labor if
 * needed, then fills dates, quantities, cost and features, adds scraps and events once per
 * allocator, and saves. The overrides copy the same dates and quantities onto the WorkOrderLabor
 * and can narrow one employee's time when per-employee time is allowed. FinishLabor fills the time
 * sheet's FinishDate from the first finished labor, and later calls on the same allocator reuse
 * it.
 */
using System;
using System.Linq;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;
using Employee = Lorvirix.Manufacture.Business.Employee;

namespace Logistyka.Web.Models
{
    public sealed class LaborAllocator : EmployeeAllocator
    {
        private WorkOrderLabor _workOrderLabor;
        /// <summary>
        /// Built once per allocator from the time sheet. It requires the routing line's
        /// WorkOrderLineId to have a value.
        /// </summary>
        private WorkOrderLabor WorkOrderLabor
        {
            get
            {
                return _workOrderLabor ?? (_workOrderLabor = new WorkOrderLabor
                       {
                           RoutingLine     = _timeSheet.RoutingLine,
                           WorkOrder       = _timeSheet.WorkOrder,
                           WorkOrderLineId = _timeSheet.RoutingLine.WorkOrderLineId.Value,
                           ScheduleId      = _timeSheet.ScheduleId,
                           Machine         = _timeSheet.Machine
                       });
            }
        }

        public LaborAllocator(TimeSheetData timeSheet) : base(timeSheet)
        {
            Labor = _labor as EmployeeLabor;
        }
        private EmployeeLabor Labor
        {
            get { return _labor as EmployeeLabor; }
            set { _labor = value; }
        }
        private bool _eventAdded;
        private bool _scrapAdded;

        /// <summary>
        /// The base call ensures the time sheet has a start date before it is read with .Value.
        /// </summary>
        internal override Result StartLabor(Employee employee)
        {
            base.StartLabor();
            DateTime startDate = _timeSheet.StartDate.Value;
            Labor = new EmployeeLabor
            {
                Employee = employee,
                Quantity = 1M,
                RoutingLine = _timeSheet.RoutingLine,
                WorkCenterId = _timeSheet.RoutingLine.WorkCenterId,
                Description = DeviceConfig.Current.Name,
                Machine = _timeSheet.Machine,
                StartDate = startDate,
                Shift = GetShiftShortcut(),
                ShiftDate = GetShiftDate()
            };

            WorkOrderLabor workOrderLabor = WorkOrderLabor;
            // When the routing line has norms and machine choice is turned off, the machine comes
            // from the norm with the lowest Priority value. It replaces the time sheet's machine
            // on both records.
            if (_timeSheet.RoutingLine.Norms.OrderBy(n => n.Priority).FirstOrDefault() != null && !Settings.Instance.AllowChooseMachine)
            {
                workOrderLabor.Machine = (Labor.Machine = _timeSheet.RoutingLine.Norms.OrderBy(n => n.Priority).FirstOrDefault()?.Machine);
            }
            workOrderLabor.StartDate = startDate;
            workOrderLabor.EmployeeLabors.Add(Labor);
            // The new EmployeeLabor is only added to the collection here. The returned Result is
            // that of saving the WorkOrderLabor.
            return workOrderLabor.Save();
        }

        internal override Result FinishLabor(Employee employee)
        {
			// When no labor from StartLabor matches this employee, as when FinishLabor runs alone,
			// the employee's unfinished labor on the same routing line is looked up instead. The
			// lookup is narrowed to the sheet's machine when one is set.
			if (Labor == null || Labor.EmployeeId != employee.Id)
			{
				int? machineId = _timeSheet.MachineId;
				var labors = employee.UnfinishedLabors().Where(l => l.RoutingLineId == _timeSheet.RoutingLineId);
				Labor = (machineId.HasValue ? labors.Where(l => l.MachineId == machineId) : labors).Get();
			}
			// Order matters here. SetCost needs the finish date and LaborTime from SetLaborDates,
			// and GetCost returns 0 without them.
			SetLaborDates();
            SetOperationQty();
            SetCost(employee);
            SetFeatures();
            Result result = new Result();
            // The flags stop scraps and events from being written again when FinishLabor runs for
            // several employees on one allocator.
            if (!_scrapAdded)
            {
                AddScraps(result);
            }
            if (!_eventAdded)
            {
                AddEvents(result);
            }
            result.Append(Labor.Save().Append(Labor.WorkOrderLabor.Save()));
            return result;
        }

        private void AddEvents(Result result)
        {
            
            // Each event ends now and starts Quantity minutes earlier. For example, 15 at 10:00
            // gives 09:45 to 10:00 and an EventTime of 15 minutes. The work center comes from a
            // saved machine, or else from the routing line.
            foreach (EventReason eventreason in _timeSheet.Events)
            {
                DateTime now = CommonExtensions.GetDbNow();
                DateTime startDate = now - TimeSpan.FromMinutes(Convert.ToDouble(eventreason.Quantity));
                Machine machine = Labor.Machine;
                LaborEvent laborEvent = new LaborEvent
                {
                    WorkOrderLaborId = Labor.WorkOrderLaborId,
                    WorkCenterId = ((machine != null && !machine.IsNew) ? machine.WorkCenter : Labor.RoutingLine.WorkCenter).Id,
                    MachineId = machine?.Id,
                    EventId = eventreason.Id,
                    Shortcut = eventreason.Shortcut,
                    Name = eventreason.Name,
                    StartDate = startDate,
                    FinishDate = now,
                    EventTime = now - startDate,
                    Shift = Labor.Shift
                };
                result += laborEvent.Save();
                // The flag is set after the first save whatever its outcome. With no events it
                // stays false.
                _eventAdded = true;
            }
        }

        private void AddScraps(Result result)
        {
            // Null quantities fail the > 0 test and are skipped. The machine is taken from the
            // WorkOrderLabor here, whereas AddEvents uses the employee labor's machine.
            foreach (ScrapReason scrapReason in _timeSheet.Scraps.Where((ScrapReason sc) => sc.Quantity > 0))
            {
                Machine machine = Labor.WorkOrderLabor.Machine;
                ScrapLabor scrapLabor = new ScrapLabor
                {
                    WorkOrderLaborId       = Labor.WorkOrderLaborId,
                    WorkCenterId           = ((machine != null && !machine.IsNew) ? machine.WorkCenter : Labor.RoutingLine.WorkCenter).Id,
                    MachineId              = machine?.Id,
                    RoutingProcessId       = Labor.RoutingLineId,
                    Shortcut               = scrapReason.Shortcut,
                    Name                   = scrapReason.Name,
                    Reason                 = scrapReason.Name,
                    ScrapQty               = scrapReason.Quantity,
                    Shift                  = Labor.Shift
                };
                result.Append(scrapLabor.Save());
                _scrapAdded = true;
            }
        }

        private void SetFeatures()
        {
            // Each value is written into the WorkOrderLabor's feature keyed by the definition's
            // shortcut.
            foreach (FeaturesAndProcessFeatureDefs featuresAndProcessFeatureDef in _timeSheet.Features)
            {
                Labor.WorkOrderLabor.Features[featuresAndProcessFeatureDef.ProcessFeatureDef.FeatureDef.Shortcut]
                    .SetValue(featuresAndProcessFeatureDef.Value);
            }
            Labor.Features.Save();
        }

        protected override void SetLaborDates()
        {
            base.SetLaborDates();
            // Labor time is finish minus start, set on both records before any per-employee
            // narrowing.
            Labor.WorkOrderLabor.LaborTime
                = (Labor.LaborTime = (Labor.FinishDate.Value - Labor.StartDate));
            // The first finished labor fixes the sheet's finish date, and the WorkOrderLabor
            // shares it.
            if (!_timeSheet.FinishDate.HasValue)
            {
                _timeSheet.FinishDate = Labor.FinishDate;
            }
            Labor.WorkOrderLabor.FinishDate = _timeSheet.FinishDate;
            if (_timeSheet.AllowPerEmployeeTime)
            {
                var employeeTime = _timeSheet.GetEmployeeTime(Labor.EmployeeId);
                if (employeeTime != null)
                {
                    switch (_timeSheet.Process.TimeLogging)
                    {
                        case TimeRegistrationMethod.FFT:
                            {
                                // FFT moves this employee's finish earlier by the minutes the
                                // employee worked less than the sheet. For example, sheet 60 and
                                // employee 45 gives 15 minutes. The WorkOrderLabor keeps the
                                // sheet-wide time.
                                TimeSpan r = TimeSpan.FromMinutes((double)(_timeSheet.LaborTime - employeeTime.LaborTime));
                                Labor.LaborTime -= r;
                                Labor.FinishDate -= r;
                                break;
                            }
                        case TimeRegistrationMethod.StartFinish:
                            {
                                // StartFinish replaces this employee's dates with the employee's
                                // own recorded start and finish, then recomputes the time. Other
                                // logging methods leave the dates unchanged.
                                Labor.StartDate = employeeTime.StartDate.Value;
                                Labor.FinishDate = employeeTime.FinishDate.Value;
                                Labor.LaborTime = Labor.FinishDate.Value - Labor.StartDate;
                                break;
                            }
                    }
                }
            }
        }

        protected override void SetOperationQty()
        {
            base.SetOperationQty();
            // Mirrors the good and scrap quantities onto the WorkOrderLabor.
            Labor.WorkOrderLabor.LaborQty = _timeSheet.GoodQty;
            Labor.WorkOrderLabor.ScrapQty = GetScrapQty();
        }

        protected override void SetCost(Employee employee)
        {
            _labor.Cost = GetCost(Labor, employee);
        }

        /// <summary>
        /// A shift whose end is not before its start lies within one day. For an overnight shift
        /// such as 22:00 to 06:00, a start at 02:00 counts toward the previous day's shift, while
        /// 23:00 stays on its own date.
        /// </summary>
        private DateTime GetShiftDate()
        {
            EmployeeShift shift = GetShift();
            TimeSpan shiftStart = TimeSpan.Parse(shift.Start);
            TimeSpan shiftEnd = TimeSpan.Parse(shift.End);
            DateTime startDate = _timeSheet.StartDate ?? Factory.DbNow;
            if (shiftEnd >= shiftStart)
            {
                return startDate.Date;
            }
            if (!(startDate.TimeOfDay.TotalHours < shiftEnd.TotalHours))
            {
                return startDate.Date;
            }
            return startDate.AddDays(-1.0).Date;
        }
    }
}
