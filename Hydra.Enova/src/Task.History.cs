/*
 * Maps rows of the HistZadan table to snapshots of a task. The foreign keys stay private and are
 * resolved lazily into Operator, Contractor, TaskStatus and TaskPriority objects. A snapshot is
 * built from a Task. Histories load for one task or for many at once, ordered by Id. Diffs
 * compares a snapshot with a previous one through the string form of each property.
 */
using Worm;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Hydra.Enova
{ 
	[DbTable("HistZadan")]
	public sealed class TaskHistory : DbObject<TaskHistory>
	{
		private Operator _modifier;
		private Contractor _contractor;
		private Operator _leader;
		private Operator _supporter;
		private TaskStatus _status;
		private TaskPriority _priority;

		[DbField("Zadanie")]
		private int TaskId { get; set; }
		[DbField("DataModyfikacji")]
		private DateTime ModifiedDate { get; set; }
		[DbField("CzasModyfikacji")]
		private int ModifiedTime { get; set; }
		[DbField("Modyfikujacy")]
		private int ModifierId { get; set; }
		[DbField("Kontrahent", FieldFlags.Nullable)]
		private int? ContractorId { get; set; }
		[DbField("Nazwa")]
		public string Name { get; set; }
		[DbField("Opis")]
		public string Description { get; set; }
		[DbField("Uwagi")]
		public string Comments { get; set; }
		[DbField("DataOd")]
		public DateTime StartDate { get; set; }
		[DbField("DataDo")]
		public DateTime EndDate { get; set; }
		[DbField("Prowadzacy", FieldFlags.Nullable)]
		private int? LeaderId { get; set; }
		[DbField("Wykonujacy", FieldFlags.Nullable)]
		private int? SupporterId { get; set; }
		[DbField("StanZadania")]
		private int StatusId { get; set; }
		[DbField("PriorytetZadania")]
		private int PriorityId { get; set; }

		/// <summary>
		/// Adds ModifiedTime as minutes to ModifiedDate; a date at midnight with 615 gives 10:15
		/// that day.
		/// </summary>
		public DateTime Modified => ModifiedDate.AddMinutes(ModifiedTime);
		/// <summary>
		/// Each lookup is cached in its field, but a null result is not cached and is fetched again
		/// on every access.
		/// </summary>
		public Operator Modifier => _modifier ?? (_modifier = DbObject<Operator>.Get(ModifierId));
		public Contractor Contractor => _contractor ?? (_contractor = DbObject<Contractor>.Get(ContractorId));
		public Operator Leader => _leader ?? (_leader = DbObject<Operator>.Get(LeaderId));
		public Operator Supporter => _supporter ?? (_supporter = DbObject<Operator>.Get(SupporterId));
		public TaskStatus Status => _status ?? (_status = DbObject<TaskStatus>.Get(StatusId));
		public TaskPriority Priority => _priority ?? (_priority = DbObject<TaskPriority>.Get(PriorityId));

		/// <summary>
		/// Runs lazily as an iterator; reading the reference properties triggers their lookups on
		/// both snapshots.
		/// </summary>
		public IEnumerable<Diff> Diffs(TaskHistory other)
		{
			// DeclaredOnly and Public skip the private id properties and inherited members.
			var props = GetType()
				.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.Name != nameof(Modified) && p.Name != nameof(Modifier));

			foreach (var p in props)
			{
				// If other is null, every previous value becomes "(null)", so each property whose
				// current text differs is reported; null and the text "(null)" compare equal.
				var prevValue = other != null ? p.GetValue(other, null) : null;
				var value = p.GetValue(this, null);
				if (prevValue == null) prevValue = "(null)";
				var prevValStr = prevValue.ToString();
				var valStr = (value ?? "(null)").ToString();
				if (valStr != prevValStr)
					yield return new Diff(p.Name, prevValStr, valStr);
			}
		}

		public TaskHistory()
		{
		}

		/// <summary>
		/// ModifiedDate, ModifiedTime and ModifierId are not set here and keep their defaults.
		/// </summary>
		public TaskHistory(Task task)
		{
			TaskId = task.Id;
			ContractorId = task.ContractorId;
			Name = task.Name;
			Description = task.Description;
			Comments = task.Comments;
			StartDate = task.StartDate;
			EndDate = task.EndDate;
			LeaderId = task.LeaderId;
			SupporterId = task.SupporterId;
			StatusId = task.StatusId;
			PriorityId = task.PriorityId;
		}

		public static DbSet<TaskHistory> Load(Task task) => Select(task).Load();

		public static IDbObjectCommand<TaskHistory> Select(Task task)
		{
			return Where(th => th.TaskId == task.Id).OrderBy(th => th.Id);
		}

		/// <summary>
		/// A task without history gets no key; each group is ordered by Id.
		/// </summary>
		public static Dictionary<int, IOrderedEnumerable<TaskHistory>> Load(IEnumerable<Task> tasks)
		{
			return
				WhereIn<int>(th => th.TaskId, tasks.Select(t => t.Id))
					.AsEnumerable()
					.GroupBy(th => th.TaskId)
					.ToDictionary(g => g.Key, g => g.OrderBy(th => th.Id));
		}
	}
}
