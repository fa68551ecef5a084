/*
 * Drives a three-step wizard for reporting a machine crash: choose the machine, choose a reason,
 * then save. MoveNext checks the current step and advances CurrentStep only when that step is
 * valid and is not the last one. StepInfo and StepError supply the prompt and the failure text for
 * the current step. A machine passes only when the configured crash event exists, the machine is
 * not new and MachineStateData reports it as Ok. Save then writes a LaborEvent that carries the
 * machine, its work center, the reason and the event.
 */
#region using directives

using System.Diagnostics.CodeAnalysis;
using Lorvirix.Manufacture.Business;
using Worm;

#endregion

namespace Logistyka.Web.Models
{
    public class CrashReportData : StepData
    {
        private readonly string _scanedCode;

        public const int MachineStepNo = 1;
        public const int ReasonStepNo = 2;
        public const int LastStepNo = 3;

        public Machine Machine;
        public string Reason;

        public CrashReportData(int currentStep, int? machineId, string reason, string scanedCode) : base(currentStep)
        {
            _scanedCode = scanedCode;
            // StepError and MoveNext treat a Machine whose IsNew is true as an unrecognised
            // scanned code.
            Machine = DbObject<Machine>.GetOrCreate(machineId);
            Reason = reason;
        }

        public CrashReportData()
        {
            Machine = new Machine();
        }

        /// <summary>
        /// Looked up again on every read by the shortcut from Settings. A missing event fails the
        /// machine step.
        /// </summary>
        public static Event EventDef
        {
            get 
            {
                string eventShortuct = Settings.Instance.CrashReportEvent;
                return DbObject<Event>.Get(e => e.Shortcut == eventShortuct); 
            }
        }

        [SuppressMessage("ReSharper", "ImpureMethodCallOnReadonlyValueField")]
        public override string StepInfo 
        { 
            get 
                {
                switch (CurrentStep)
                {
                    case MachineStepNo: return "KOD MASZYNY \n zeskanuj lub wybierz z listy";
                    case ReasonStepNo: return "Wybierz z listy powód awarii";
                    case LastStepNo: return "Zapisz lub cofnij i zmień";
                    default:
                        return string.Empty; 
                }
            } 
        }

        public override string StepError
        {
            get
            {
                switch (CurrentStep)
                {
                    case MachineStepNo: if (EventDef == null)
                        {
                            return "Niezdefiniowany kod awarii w ustawieniach programu";
                        }
                        // A known machine fails only when it is not Ok, so the message shows its
                        // current state's description.
                        return Machine.IsNew ?
                            "Błędna maszyna: " + _scanedCode :
                            "Już zgłoszone: " + new MachineStateData(Machine).State.GetDescription();
                    case ReasonStepNo: return "Nie wybrano przyczyny awarii";
                    default:
                        return string.Empty;
                }
            }
        }

        public override void MoveNext()
        {
            switch (CurrentStep)
            {
                case MachineStepNo:
                    IsValid = EventDef != null && !Machine.IsNew;
                    if (IsValid)
                    {
                        IsValid = new MachineStateData(Machine).State == MachineState.Ok;
                    } 
                    break;
                case ReasonStepNo: IsValid = !string.IsNullOrWhiteSpace(Reason); break;
            }
            // An invalid step leaves CurrentStep where it is, so StepError describes that step.
            // The last step never moves forward.
            if (CurrentStep != LastStepNo && IsValid)
            {
                CurrentStep++;
            }
        }

        /// <summary>
        /// Reads EventDef.Id again, so the configured event must still exist at save time; the
        /// machine step checked this earlier.
        /// </summary>
        public Result Save()
        {
            var le = new LaborEvent()
           {
               Machine =  Machine,
               WorkCenter = Machine.WorkCenter,
               WorkOrderLaborId = -1,
               Reason = this.Reason,
               EventId = EventDef.Id
           };
                      
            return le.Save();
        }
    }
}
