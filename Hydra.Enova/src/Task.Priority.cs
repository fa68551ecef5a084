/*
 * Maps priority rows and fetches each one's definition lazily; Priorities loads all rows once,
 * ordered by Ordinal, into a static field shared by every caller.
 */
using Worm;
using System.Linq;
using System.Linq.Expressions;

namespace Hydra.Enova
{
	[DbTable("PriorytetyZadan")]
	public sealed class TaskPriority : DbObject<TaskPriority>
	{
		private TaskDefinition _definition;
		private static DbSet<TaskPriority> _priorities;

		[DbField("Definicja")]
		public int DefinitionId { get; set; }
		[DbField("Lp")]
		public int Ordinal { get; set; }
		[DbField("Nazwa")]
		public string Name { get; set; }

		public TaskDefinition Definition => _definition ?? (_definition = DbObject<TaskDefinition>.Get(DefinitionId));

		public static DbSet<TaskPriority> Priorities => _priorities ?? (_priorities = All().OrderBy(status => status.Ordinal).Load());

		/// <summary>
		/// TaskHistory.Diffs compares priorities through this, so two priorities with the same Name
		/// show no change.
		/// </summary>
		public override string ToString() => Name;
	}
}
