/*
 * A user-defined state of work orders, with the base state it stands for.
 */
using Worm;

namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// A user-named state, found by its shortcut, that maps to one of the base WorkOrderState
    /// values.
    /// </summary>
    [DbTable("WorkOrderCustomState")]
    public class WorkOrderCustomState : ManufactureObject<WorkOrderCustomState>
    {
        [DbField(50, FieldFlags.Indexed)]
        public string Shortcut { get; set; }

        [DbField(255)]
        public string Name { get; set; }

        [DbField]
        public WorkOrderState WorkOrderState { get; set; }

        public static WorkOrderCustomState Get(string shortcut)
        {
            // Looks the state up by exact Shortcut.
            return DbObject<WorkOrderCustomState>.Get(s => s.Shortcut == shortcut);
        }

        public override string ToString()
        {
            // Shows the Name, which stays null if it was never set.
            return Name;
        }
    }
}
