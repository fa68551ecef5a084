/*
 * Represents one handler entry for display in a list, with a label and an event type. Its state is
 * read live from the shared DbObjectActionEvents script.
 */
using Worm.Ui.Core;

namespace Worm.Ui.Core
{
    public class DbObjectEventItem
    {
        private readonly DbObjectActionEvents _dbObjectEvents;

        public DbObjectEventItem(DbObjectActionEvents appEvents, string name, DbObjectActionEvents.DbObjectActionEventType type)
        {
            _dbObjectEvents = appEvents;
            Name = name;
            Type = type;
        }

        public DbObjectActionEvents.DbObjectActionEventType Type { get; set; }

        public bool IsExist => _dbObjectEvents.IsEventExist(Type);

        public bool IsBold => IsExist;

        /// <summary>
        /// Shows the handler name in parentheses once the handler exists, otherwise a fixed
        /// placeholder label.
        /// </summary>
        public string MethodName => IsExist ? "(" + _dbObjectEvents.GetName(Type) + ")" : "(Zaimplementuj zdarzenie)";

        public string Name { get; set; }

        public void AddEventCode()
        {
            // Appends an empty handler; nothing changes if one already exists.
            _dbObjectEvents.Add(Type);
        }

        public string GetMethodName() => _dbObjectEvents.GetName(Type);
    }
}
