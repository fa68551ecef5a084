/*
 * Maps enova tasks as reminders. Reading uses a Worm query, while saving goes through an enova
 * business session. Load picks non-obsolete, non-rejected tasks that start within a date window
 * and belong either to the operator or to one of the operator's entitlement roles. Save copies
 * every mapped field onto the session's Task row, commits, saves the session, then takes the
 * database Id and reloads.
 */
using System;
using System.Linq;
using Hydra.Core;
using Soneta.Business.Db;
using Worm;

namespace Hydra.Enova
{
    [DbTable("Tasks", Flags = TableFlags.External | TableFlags.Cache)]
    public sealed class Reminder : EnovaObject<Reminder>
    {
        private Operator _operator;
        [DbField("Operator")]
        public int OperatorId { get; set; }

        [DbField("RoleGuid")]
        public Guid RoleGuid { get; set; }

        [DbField("Start")]
        public DateTime Start { get; set; }

        [DbField("End")]
        public DateTime End { get; set; }

        [DbField("Notification")]
        public DateTime Notification { get; set; }

        [DbField("Progress")]
        public ReminderProgress Progress { get; set; }

        [DbField("Name")]
        public string Name { get; set; }

        [DbField("Description")]
        public string Description { get; set; }

        public Operator Operator => _operator ?? (_operator = Operator.Get(OperatorId));

        public static DbSet<Reminder> Load(Operator user, DateTime start, DateTime end)
        {
            // Guids of all entitlement roles of the user, used below in a WhereIn.
            var roles = user.Entitle.EntitleRoles.Select(entitleRole => entitleRole.RoleGuid);
            // The filter is: status not Obsolete or Rejected, AND start <= Start <= end (both
            // bounds inclusive), AND (OperatorId equals the user, OR RoleGuid is one of the user's
            // roles). A task owned by another operator still matches when its role is one of this
            // user's roles.
            return Where(r => r.Progress != ReminderProgress.Obsolete && r.Progress != ReminderProgress.Rejected && r.Start >= start && r.Start <= end)
                .And().LParen()
                    .Where(r => r.OperatorId == user.Id)
                .Or()
                    .WhereIn(r => r.RoleGuid, roles).RParen().Load();
        }

        /// <summary>
        /// The count is taken after loading the full matching set.
        /// </summary>
        public static int GetRemindersCount(Operator enovaOperator, DateTime startDate, DateTime endDate)
        {
            return Load(enovaOperator, startDate, endDate).Count;
        }

        public override Result Save()
        {
            return Save(EnovaLoader.DefaultCredential);
        }

        private Result Save(SessionCredential credential)
        {
            var result = new Result();

            try
            {
                // EnovaLoader.Load must run before a session is created.
                EnovaLoader.Load();

                Soneta.Business.Db.Task reminder;

                using (var session = EnovaLoader.CreateSession(credential))
                {
                    // Changes made inside this transaction persist only after both t.Commit and
                    // session.Save. An exception before that skips both and is returned in the
                    // result.
                    using (var t = session.Logout(true))
                    {
                        var module = BusinessModule.GetInstance(session);

                        if (IsNew)
                        {
                            // New reminders get a new Task row; existing ones are fetched by Id
                            // from the module's Tasks.
                            reminder = new Soneta.Business.Db.Task(null);
                            module.Tasks.AddRow(reminder);
                        }
                        else
                            reminder = module.Tasks[Id];

                        reminder.Operator = module.Operators[OperatorId];
                        reminder.RoleGuid = RoleGuid;
                        reminder.Start = Start;
                        reminder.End = End;
                        reminder.Notification = Notification;
                        // Progress is stored as its underlying int value.
                        reminder.Progress = (int)Progress;
                        reminder.Name = Name;
                        reminder.Description = Description;
                        t.Commit();
                    }

                    session.Save();
                }

                // Taking the row's ID gives a newly inserted reminder its database identifier
                // before Reload.
                Id = reminder.ID;

                Reload(true);
            }
            catch (Exception e)
            {
                result.AddError(e);
            }

            return result;
        }
    }
}
