/*
 * Registers this module's table adapters and, after the base installation, runs two data moves
 * through a LogisticFixer.
 */
using System.Collections.Generic;
using Lorvirix.Priroren;
using Worm;
using Worm.Settings;

namespace Logistyka.Web.Models
{
    public class LogisticModule : WormModule
    {
        public override IEnumerable<TableAdapter> RegisteredAdapters
        {
            get
            {
                yield return UserData.Adapter;
                yield return ProgramIssue.Adapter;
                yield return ProgramIssueLine.Adapter;
                yield return ProgramIssueUsable.Adapter;
                yield return DeviceConfig.Adapter;
                yield return UserConfig.Adapter;
                yield return Device.Adapter;
            }
        }

        /// <summary>
        /// The two moves run in this order, and each runs only if everything before it succeeded.
        /// Both moves write into the same result, so that result is what the caller sees.
        /// </summary>
        public override Result Install()
        {
            var result = base.Install();
            var fixer = new LogisticFixer();
            if (result.Succeed)
            {
                fixer.MoveConfigToUserData(result);
            }

            if (result.Succeed)
            {
                fixer.MoveConfigOwnTable(result);
            }
            return result;
        }
    }
}
