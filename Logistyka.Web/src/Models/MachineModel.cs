/*
 * Holds a machine's id and a label for option lists, shortcut then name in parentheses, e.g. "M1
 * (Press)"; the parameterless constructor leaves both null.
 */
using Lorvirix.Manufacture.Business;

namespace Logistyka.Web.Models
{
    public sealed class MachineModel
    {
        public MachineModel()
        {
        }

        public MachineModel(Machine machine)
        {
            Id = machine.Id;
            Name = machine.Shortcut + " (" + machine.Name + ")";
        }

        public string Name { get; }
        public int? Id { get; }
    }
}
