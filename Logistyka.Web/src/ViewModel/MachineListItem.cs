/*
 * Wraps a Machine as a select-list entry whose text reads shortcut, then name in parentheses.
 */
using Lorvirix.Manufacture.Business;

namespace Logistyka.Web.ViewModel
{
    public class MachineListItem : SelectListItem<Machine>
    {
        public MachineListItem(Machine machine) : base(machine)
        {
            Text = machine.Shortcut + " - (" + machine.Name + ")";
        }

        public string SourceName { get; set; }
    }
}
