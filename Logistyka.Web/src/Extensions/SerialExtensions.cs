/*
 * Finds or creates serial-number definitions and serials from their text keys. A new definition is
 * saved immediately, but a serial built by Create or GetOrCreate is returned without being saved.
 */
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.Extensions
{
    public static class SerialExtensions
    {
        public static SerialDefinition GetOrCreateDefinition(this string shortcut)
        {
            var def = SerialDefinition.Get(shortcut) ?? new SerialDefinition(shortcut);

            if (def.IsNew)
            {
                def.Save();
            }

            return def;
        }

        public static Serial Create(this string number, string def, WorkOrderLine workOrderLine = null)
        {
            var ser = new Serial
            {
                Number = number,
                Definition = GetOrCreateDefinition(def)
            };

            if (workOrderLine == null)
            {
                return ser;
            }

            ser.DocumentLineId = workOrderLine.Id;
            // The serial is numbered one past the line's current Serials count, so 3 existing
            // serials gives 4. A serial from GetOrCreate's fallback carries no line.
            ser.DocumentLineNr = workOrderLine.Serials.Count + 1;
            return ser;
        }

        public static Serial GetOrCreate(this string number, string def)
        {
            return Serial.Get(GetOrCreateDefinition(def), number) ?? Create(number, def);
        }
    }
}
