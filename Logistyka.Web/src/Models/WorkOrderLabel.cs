/*
 * A base for step-by-step work order label entry, where the step constants mark the lot, label
 * quantity and final steps.
 */
using System.ComponentModel.DataAnnotations;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Process = Lorvirix.Manufacture.Business.Process;

namespace Logistyka.Web.Models
{
    public class WorkOrderLabel : WorkOrderDataBase
    {
        public const int LotStepNo = 2;
        public const int LabelQtyStepNo = 3;
        public const int LastStepNo = 4;

        protected WorkOrderLabel()
        {
        }

        protected WorkOrderLabel(string documnetType) : base(documnetType)
        {
        }

        public override void MoveNext()
        {
            IsValid = Valid().Succeed;
            // Advances only on valid input and stops at step 4: valid input at step 3 moves to 4,
            // and at step 4 it stays.
            if (CurrentStep != LastStepNo && IsValid)
                CurrentStep++;
        }
    }
}
