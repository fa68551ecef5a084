/*
 * Module whose only registered table adapter is the one for Setting.
 */
using System.Collections.Generic;

namespace Worm.Settings
{
    public class SettingsModule : WormModule
    {
        public override IEnumerable<TableAdapter> RegisteredAdapters
        {
            get
            {
                yield return DbObject<Setting>.Adapter;
            }
        }
    }
}
