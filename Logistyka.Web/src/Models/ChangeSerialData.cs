/*
 * Edits the child serial numbers that hang under an existing MAC serial. SetMac sets the MAC
 * first. Validating the MAC step looks up the root serial and copies the numbers of its current
 * children into Numbers, matching each child's definition shortcut against NumbersDef, so the
 * later steps start prefilled. Save runs the shared duplicate checks, then reconciles the root's
 * children with Numbers and saves the root.
 */
using Logistyka.Web.Extensions;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.Models
{
    public class ChangeSerialData : SerialDataBase
    {
        public string Mac { get; set; }

        /// <summary>
        /// Looks up the serial of the MAC definition (key 1 is MacStepNo) whose number is Mac.
        /// Because of ??, a null lookup is not cached and is retried on every access.
        /// </summary>
        public Serial RootSerial => _rootSerial ??
                                    (_rootSerial = Serial.Get(NumbersDef[1].GetOrCreateDefinition(), Mac));

        /// <summary>
        /// With no root serial this returns a new, empty WorkOrderLine rather than null.
        /// </summary>
        public override WorkOrderLine WorkOrderLine =>
            RootSerial != null ? WorkOrderLine.GetOrCreate(RootSerial.DocumentLineId) : new WorkOrderLine();

        protected override Result Valid()
        {
            var result = new Result();
            switch (CurrentStep)
            {
                case MacStepNo:
                    if (string.IsNullOrEmpty(Mac))
                    {
                        // Returns at once, so the root lookup below never runs with an empty MAC.
                        return result.AddError("Nie odczytano numeru MAC");
                    }
                    if (RootSerial == null)
                    {
                        result.AddError($"Numer MAC={Mac} nie jest przypisany do zlecenia");
                    }
                    else
                    {
                        // Each definition whose child exists under the root overwrites its slot in
                        // Numbers. Slots with no matching child keep whatever they held before.
                        foreach (var def in NumbersDef)
                        {
                            var serial = RootSerial.Children.FirstOrDefault(c => c.Definition.Shortcut == def.Value);
                            if (serial != null)
                            {
                                Numbers[def.Key] = serial.Number;
                            }
                        }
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
            Valid(Mac, result);

            if (result.Fail)
            {
                return result;
            }

            // The MAC entry is skipped because the root itself is the MAC serial. For each other
            // definition, an empty value removes the matching child, and a non-empty value updates
            // that child or adds a new one, so clearing a field deletes that device from the root.
            foreach (var def in NumbersDef.Where(nd => nd.Key != MacStepNo))
            {
                var value = Numbers[def.Key];
                var serial = RootSerial.Children.FirstOrDefault(c => c.Definition.Shortcut == def.Value);
                if (string.IsNullOrEmpty(value))
                {
                    if (serial != null)
                    {
                        RootSerial.Children.Remove(serial);
                    }
                }
                else
                {
                    if (serial != null)
                    {
                        serial.Number = value;
                    }
                    else
                    {
                        RootSerial.Children.Add(value.GetOrCreate(def.Value));
                    }
                }
            }

            return RootSerial.Save();
        }

        public void SetMac(string scanedCode)
        {
            // Writes only Mac. Numbers[MacStepNo], which SetProperty would fill, is left
            // untouched.
            Mac = scanedCode;
        }

        private Serial _rootSerial;
    }
}
