/*
 * Holds the shared state and step flow for the serial-scanning wizards. Numbers keeps one scanned
 * value per step key 1 to 7, and SetProperty fills the slot of the current step. MoveNext runs the
 * subclass's Valid() for the current step and advances only if it succeeds, and StepError reports
 * the same check. NumbersDef maps each step key to the serial definition name used to find or
 * create child serials.
 */
using Logistyka.Web.Models;
using System.Collections.Generic;
using System.Linq;
using Logistyka.Web.Properties;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.Models
{
    public abstract class SerialDataBase : StepData
    {
        /// <summary>
        /// Step numbers double as the keys of Numbers and NumbersDef, and their order is the scan
        /// order.
        /// </summary>
        public const int MacStepNo = 1;
        public const int ImcStepNo = 2;
            public const int BaseStepNo = 3;
            public const int SbcStepNo = 4;
        public const int ProcStepNo = 5;
            public const int Modem1StepNo = 6;
            public const int Modem2StepNo = 7;
        /// <summary>
        /// LastStepNo is the final save step and has no slot in Numbers or NumbersDef.
        /// </summary>
        public const int LastStepNo = 8;

        public abstract WorkOrderLine WorkOrderLine { get; }

        /// <summary>
        /// Checks only the current step; subclasses switch on CurrentStep.
        /// </summary>
        protected abstract Result Valid();

        public abstract Result Save();

        /// <summary>
        /// Creates the same keys as NumbersDef, all empty. The step counter is left to StepData's
        /// parameterless constructor.
        /// </summary>
        protected SerialDataBase()
        {
            Numbers = new Dictionary<int, string>
            {
                {MacStepNo, string.Empty},
                {ImcStepNo, string.Empty},
                {BaseStepNo, string.Empty},
                {SbcStepNo, string.Empty},
                {ProcStepNo, string.Empty},
                {Modem1StepNo, string.Empty},
                {Modem2StepNo, string.Empty},
            };
        }
        protected SerialDataBase(int currentStep) : base(currentStep)
        {
            // Copies the keys of NumbersDef, so the slots always match the definitions.
            Numbers = NumbersDef.ToDictionary(d => d.Key, d => string.Empty);
        }

        /// <summary>
        /// A new dictionary is built on every access, so changes made to the returned dictionary
        /// are not kept.
        /// </summary>
        public static Dictionary<int, string> NumbersDef
        {
            get
            {
                return new Dictionary<int, string>
                           {
                               {MacStepNo, Resources.Serial_MAC},
                               {ImcStepNo, Resources.Serial_IMC_PASS},
                               {BaseStepNo, Resources.Serial_BASE},
                               {SbcStepNo, Resources.Serial_SBC},
                               {ProcStepNo, Resources.Serial_PłytkaProc},
                               {Modem1StepNo, Resources.Serial_MODEM1},
                               {Modem2StepNo, Resources.Serial_MODEM2},
                           };
            }
        }
        public Dictionary<int, string> Numbers { get; set; }

        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case MacStepNo:
                        return "Odczytaj MAC";
                    case ImcStepNo:
                        return "Odczytaj IMC PASS";
                    case BaseStepNo:
                        return "Odczytaj BASE";
                    case SbcStepNo:
                        return "Odczytaj SBC lub zapisz";
                    case ProcStepNo:
                        return "Odczytaj PłytkaProc lub zapisz";
                    case Modem1StepNo:
                        return "Odczytaj MODEM1 lub zapisz";
                    case Modem2StepNo:
                        return "Odczytaj MODEM2 lub zapisz";
                    case LastStepNo:
                        return "Zapisz";
                    default:
                        return base.StepInfo;
                }
            }
        }

        /// <summary>
        /// Re-runs Valid() for the current step on every read.
        /// </summary>
        public override string StepError => Valid().ToString();

        protected void Valid(string mac, Result result)
        {
            // Adds one error for each child slot whose value equals the MAC.
            foreach (var def in Numbers.Where(n => n.Key != MacStepNo && n.Value == mac))
            {
                result.AddError($"Podrzędne urządzenie {NumbersDef[def.Key]} ma ten sam numer co urządzenie nadrzędne MAC {mac}.");
            }
            // Then groups the non-empty values across all slots, MAC included. For example, IMC=A1
            // and SBC=A1 form a group of 2 and add one error that reports A1 with the count 2.
            foreach (var group in Numbers.Where(n => !string.IsNullOrEmpty(n.Value)).GroupBy(n=>n.Value).Where(g=>g.Count()>1))
            {
                result.AddError($"Numer {group.Key} występuje {group.Count()} razy.");
            }
        }

        public override void MoveNext()
        {
            // IsValid keeps the outcome, and a failed step stays current. Steps 4 to 7 have no
            // cases in the shown Valid overrides, so they add no errors.
            IsValid = Valid().Succeed;
            if (IsValid)
            {
                CurrentStep++;
            }
        }

        public void SetProperty(string scanedCode)
        {
            // Overwrites the slot of the current step, so scanning a step again replaces its
            // value.
            Numbers[CurrentStep] = scanedCode;
        }
    }
}
