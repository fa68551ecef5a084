/*
 * Tracks the current step of a multi-step form and records labor on a paint line's schedule.
 * Derived forms start at step 1 and call CreateLabor. It may first save a child copy of the line's
 * schedule, then saves the work-order labor, and adds employee labor only while the caller's
 * Result holds no errors.
 */
using System.Linq;
using Logistyka.Web.Models.Campaign;
using Lorvirix.Priroren;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Lorvirix.Manufacture.Location;
using Worm;

namespace Logistyka.Web.Models
{
    public abstract class CampaignStepBase : CampaignBase
    {
        public bool IsValid { get; set; } = true;

        protected CampaignStepBase() => CurrentStep = 1;

        protected CampaignStepBase(int currentStep)
        {
            CurrentStep = currentStep;
        }

        public virtual void MovePrev()
        {
            // Step 1 is the floor, so going back from it does nothing.
            if (CurrentStep != 1) CurrentStep--;
        }

        public virtual string StepInfo => null;

        public int CurrentStep { get; set; }

        /// <summary>
        /// Both labor timestamps use one database time. When newScheduleDesc is given, the labor
        /// goes on a new child schedule planned for qty + scrapQty (10 + 2 gives 12) instead of the
        /// line's own schedule.
        /// </summary>
        protected static WorkOrderLabor CreateLabor(Employee employee, PaintLine currentLine, decimal qty, decimal scrapQty, Result result, string newScheduleDesc = null)
        {
            var now = Factory.DbNow;
            var schedule = string.IsNullOrEmpty(newScheduleDesc)
                ? currentLine.Schedule
                : CreateCopy(currentLine.Schedule, newScheduleDesc, qty + scrapQty, result);
            var labor = BaseLaborData.CreateWorkOrderLabor(schedule, qty, scrapQty, now, now);
            result.Append(labor.Save());
            // The check covers every error appended to the Result so far, including a failed
            // schedule-copy save and errors the caller added earlier.
            if (result.Succeed) BaseLaborData.CreateEmployeeLabor(labor, employee, now);
            return labor;
        }

        private static Schedule CreateCopy(Schedule source, string description, decimal planQty, Result result)
        {
            var copy = new Schedule();
            // All fields come from source; the lines below then override identity, state,
            // description, planned quantity and parent.
            DbObject<Schedule>.Adapter.CopyObject(source, copy);
            // Clearing the copied Id keeps the copy from carrying the source's identity when it is
            // saved.
            copy.Id = DbObject.ZeroId;
            copy.SetActive();
            copy.Description = description;
            copy.PlanQty = planQty;
            copy.Parent = source;
            result.Append(copy.Save());
            return copy;
        }

        protected string _scanedCode;
    }
}
