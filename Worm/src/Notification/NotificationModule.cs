/*
 * Module whose only registered table adapter is the notification table's.
 */
using System.Collections.Generic;

namespace Worm.Notification
{
    public class NotificationModule : WormModule
    {
        public override IEnumerable<TableAdapter> RegisteredAdapters
        {
            get { yield return Notification.Adapter; }
        }
    }
}
