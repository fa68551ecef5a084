/*
 * Builds a new MAC serial, with its child device serials, for the work order line given by WolId.
 * The steps follow SerialDataBase. The MAC read into Numbers[MacStepNo] must not already exist as
 * a serial number, IMC PASS and BASE are required, and the later parts are optional. Save runs the
 * shared duplicate checks, creates the MAC serial on the work order line, adds a child for each
 * filled slot and saves them together.
 */
using Logistyka.Web.Extensions;
using Logistyka.Web.Properties;
using Worm;
using Lorvirix.Manufacture.Business;
namespace Logistyka.Web.Models
{
    public class CreateSerialData : SerialDataBase
    {
        public CreateSerialData()
        {
        }

        /// <summary>
        /// Starts the wizard at step 1, the MAC step.
        /// </summary>
        public CreateSerialData(int wolId) :base(1)
        {
            WolId = wolId;
        }

        /// <summary>
        /// Loaded by WolId on first access. A null result is not cached, so the lookup repeats.
        /// </summary>
        public override WorkOrderLine WorkOrderLine =>
            _workOrderLine ?? (_workOrderLine = WorkOrderLine.Get(WolId));

        public int WolId { get; set; }

        protected override Result Valid()
        {
            var result = new Result();

            switch (CurrentStep)
            {
                case MacStepNo:
                    var mac = Numbers[MacStepNo];
                    if (string.IsNullOrEmpty(mac))
                    {
                        return result.AddError("Nie odczytano numeru MAC");
                    }

                    // Rejects a MAC that equals the number of any existing serial, whatever its
                    // definition.
                    if (Serial.Where(s => s.Number == mac).Any())
                    {
                        result.AddError("Ten MAC juz był czytany");
                    }

                    break;
                case ImcStepNo:
                    if (string.IsNullOrWhiteSpace(Numbers[ImcStepNo]))
                    {
                        result.AddError("IMC PASS jest obowiązkowy");
                    }

                    break;
                case BaseStepNo:
                    if (string.IsNullOrWhiteSpace(Numbers[BaseStepNo]))
                    {
                        result.AddError("BASE jest obowiązkowy");
                    }

                    break;
            }

            return result;
        }

        public override Result Save()
        {
            var result = new Result();
            var mac = Numbers[MacStepNo];
            Valid(mac, result);
            if (result.Fail)
            {
                return result;
            }
            var serialMac = mac.Create(Resources.Serial_MAC, WorkOrderLine);
            // Runs i from 2 to 7, ImcStepNo through Modem2StepNo, because LastStepNo has no slot.
            // Empty slots are skipped, so optional parts that were not scanned create no child.
            for (var i = ImcStepNo; i < LastStepNo; i++)
            {
                if (!string.IsNullOrEmpty(Numbers[i]))
                {
                    serialMac.Children.Add(Numbers[i].Create(NumbersDef[i]));
                }
            }
            // The outcome of saving the whole MAC serial tree is merged into result.
            result.Append(serialMac.Save());

            return result;
        }

        private Lorvirix.Manufacture.Business.WorkOrderLine _workOrderLine;
    }
}
