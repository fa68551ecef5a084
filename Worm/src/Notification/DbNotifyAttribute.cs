/*
 * Attribute carrying a set of operation flags; the parameterless form selects insert, update,
 * delete, lock and unlock together.
 */
using System;

namespace Worm.Notification
{
    public class DbNotifyAttribute : Attribute
    {
        /// <summary>
        /// Only written by the constructors.
        /// </summary>
        internal readonly OperationType HandledOperationsType;

        public DbNotifyAttribute()
            : this(OperationType.Insert | OperationType.Update | OperationType.Delete | OperationType.Lock | OperationType.Unlock)
        {
        }

        public DbNotifyAttribute(OperationType handledOperationsType)
        {
            HandledOperationsType = handledOperationsType;
        }
    }
}
