/*
 * Base for multi-step work order input forms whose final step, number 2, is choosing quantities on
 * BOM lines. It adds that step's hint text and validation on top of WorkOrderDataBase and leaves
 * earlier steps to the base class. MoveNext refreshes IsValid and advances one step only while
 * valid and before the last step. Derived classes supply BomLines and Save.
 */
using System.Collections.Generic;
using System.Linq;
using Worm;

namespace Logistyka.Web.Models
{
    public abstract class WorkOrderInputBase : WorkOrderDataBase
    {
        public const int LastStepNo = 2;

        public abstract System.Collections.Generic.List<BomLineIssue> BomLines { get; }

        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case LastStepNo:
                        // Product orders show no hint on the last step.
                        return IsProductOrder ? "" : "Wybierz składnik lub Zapisz";
                    default: return base.StepInfo;
                }
            }
        }

        protected WorkOrderInputBase(string documentType ) : base(documentType)
        {
        }

        protected WorkOrderInputBase()
        {
        }

        protected internal override Result Valid()
        {
            var result = new Result();

            switch (CurrentStep)
            {
                case LastStepNo:
                    // The last step is valid only when at least one BOM line has a positive
                    // TakenQty, so an empty list fails too.
                    if (!BomLines.Any(bl => bl.TakenQty > 0)) result.AddError("Nie wskazano ilości na żadnej z pozycji");
                    break;
                default:
                    result = base.Valid();
                    break;
            }

            return result;
        }

        public override void MoveNext()
        {
            // IsValid is recomputed on every call, including on the last step, where the step does
            // not change.
            IsValid = Valid().Succeed;

            switch (CurrentStep)
            {
                // MoveNext never moves past LastStepNo; calling it there only updates IsValid.
                case LastStepNo:
                    break;
                default:
                    if (IsValid) CurrentStep += 1;
                    break;
            }
        }

        public abstract Result Save();
    }

}
