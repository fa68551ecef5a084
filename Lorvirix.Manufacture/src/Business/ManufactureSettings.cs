/*
 * Settings of the manufacturing module kept in the database (Worm.Settings).
 */
using System.Collections.Generic;
using System.Linq;
using Hydra.Enova;
using Worm;
using Worm.Settings;

namespace Lorvirix.Manufacture.Business
{
    public class ManufactureSettings
    {
        private const string Prefix = "Manufacture.";

        /// <summary>
        /// A work order state under which no work may be registered.
        /// </summary>
        public class BlockedState
        {
            public BlockedState(WorkOrderState state)
            {
                State = state;
            }

            public WorkOrderState State { get; }
        }

        /// <summary>
        /// Store of the work in progress (materials moved to production).
        /// </summary>
        public Store DefaultWorkInputStore
        {
            get => DbObject<Store>.Get(Setting.GetValue(Prefix + nameof(DefaultWorkInputStore), DbObject.ZeroId));
            set => Setting.SetValue(Prefix + nameof(DefaultWorkInputStore), value?.Id ?? DbObject.ZeroId, "Magazyn produkcji w toku");
        }

        /// <summary>
        /// Whether an issue takes its cost from its store document once that is made; kept for the
        /// running process only.
        /// </summary>
        public bool WorkOrderIssueSetCostAfterIssue { get; set; } = true;

        /// <summary>
        /// The work order states under which no work may be registered, as a list of their values
        /// ("Closed;Ended").
        /// </summary>
        public List<BlockedState> WorkOrderLaborBlockedWorkOrderStates
        {
            get
            {
                var text = Setting.GetValue(Prefix + nameof(WorkOrderLaborBlockedWorkOrderStates), "Closed");
                return (text ?? string.Empty).Split(';', ',')
                    .Select(s => s.Trim())
                    .Where(s => s.Length > 0)
                    .Select(s => System.Enum.TryParse(s, true, out WorkOrderState state) ? new BlockedState(state) : null)
                    .Where(s => s != null)
                    .ToList();
            }
        }
    }
}
