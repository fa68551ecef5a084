/*
 * Maps task-definition rows and provides lookups around them. It returns the statuses and
 * priorities belonging to a definition and finds a definition by shortcut, checking the cache
 * before querying. It also loads enabled task-kind definitions ordered by name, optionally
 * narrowed to the ids a user may access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Worm;
using Worm.Authentication;

namespace Hydra.Enova
{
    /// <summary>Definicja zadania</summary>
    [DbTable("DefZadan", Flags = TableFlags.Memo)]
    public sealed class TaskDefinition : EnovaObject<TaskDefinition>
    {
        /// <summary>Symbol</summary>
        [DbField("Symbol")]
        public string Shortcut { get; set; }

        /// <summary>Nazwa</summary>
        [DbField("Nazwa")]
        public string Name { get; set; }

        /// <summary>Rodzaj</summary>
        [DbField("Rodzaj")]
        public TaskDefinitionKind Kind { get; set; }

        /// <summary>Opis w HTML</summary>
        [DbField("OpisHTML")]
        public bool IsHtmlDescription { get; set; }

        /// <summary>Czy zdefinicja jest wyłączona?</summary>
        /// <remarks>Enova calls this blokada</remarks>
        [DbField("Blokada")]
        public bool IsDisabled { get; set; }

        #region Properties
        /// <summary>Returns list of all avaiable statuses of this definition</summary>
        public IEnumerable<TaskStatus> Statuses
        {
            get
            {
                // Filters the shared status list on each enumeration, keeping those of this
                // definition that are not disabled.
                return TaskStatus.Statuses.Where(s => s.DefinitionId == Id
                                                      && !s.IsDisabled);
            }
        }

        /// <summary>Returns list of all avaiable priorities of this definition</summary>
        public IEnumerable<TaskPriority> Priorities
        {
            // Unlike Statuses, priorities are matched only by definition, with no disabled check.
            get { return TaskPriority.Priorities.Where(priority => priority.DefinitionId == Id); }
        }

        public static TaskDefinition Get(string shortcut)
        {
            // Tries cached objects first and queries only on a miss; the result is null if neither
            // finds the shortcut.
            return GetCached(td => td.Shortcut == shortcut)
                   ?? Get(td => td.Shortcut == shortcut);
        }

        /// <summary>Returns Shortcut</summary>
        public override string ToString()
        {
            return Shortcut;
        }

        public static IDbObjectCommand<TaskDefinition> Actives
        {
            get
            {
                // Builds a command for definitions that are not disabled and are of task kind,
                // sorted by name. Nothing runs until Load is called on it.
                return Where(td => !td.IsDisabled
                                   && td.Kind == TaskDefinitionKind.Task)
                    .OrderBy(td => td.Name);
            }
        }

        /// <summary>Load all active task definitions</summary>
        public static DbSet<TaskDefinition> Load()
        {
            return Actives.Load();
        }

        /// <summary>Load all permitted active task definitions</summary>
        public static DbSet<TaskDefinition> Load(IUser user)
        {
            // Gets the ids the user may access for this object type and adds them as an extra
            // filter on Actives, so the result is both active and permitted.
            var permittedIds = Right.GetAccessibleIds(user, EnovaObjectName);
            return Actives.Where(d => permittedIds.Contains(d.Id)).Load();
        }
        #endregion
    }
}
