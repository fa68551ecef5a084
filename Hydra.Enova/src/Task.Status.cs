/*
 * Maps task status rows and fetches each one's definition lazily; Statuses loads the rows with
 * IsDisabled false once, ordered by Ordinal, into a static cache.
 */
using Worm;
using System.Linq;
using System.Linq.Expressions;

namespace Hydra.Enova
{
	[DbTable("StanyZadania")]
	public sealed class TaskStatus : DbObject<TaskStatus>
	{
		private TaskDefinition _definition;
		private static DbSet<TaskStatus> _statuses;

		[DbField("Definicja")]
		public int DefinitionId { get; set; }
		[DbField("Lp")]
		public int Ordinal { get; set; }
		[DbField("Nazwa")]
		public string Name { get; set; }
		[DbField("Aktywny")]
		public bool IsActive { get; set; }
		[DbField("Blokada")]
		public bool IsDisabled { get; set; }

		public TaskDefinition Definition => _definition ?? (_definition = DbObject<TaskDefinition>.Get(DefinitionId));

		/// <summary>
		/// IsActive is not filtered, so statuses that are not active but not blocked are still
		/// included.
		/// </summary>
		public static DbSet<TaskStatus> Statuses => _statuses ?? (_statuses = Where(s=>s.IsDisabled == false).OrderBy(s => s.Ordinal).Load());

		public override string ToString() => Name;
	}
}
