/*
 * Holds two layout settings classes. JsonSettingsBase reads each one from its own JSON file, and
 * the result is cached in a static field the first time Instance is used; Instance returns that
 * same object afterwards. TimeRegisterSettings also turns a time-sheet model into a to-do quantity
 * text using a configurable pattern.
 */
using System.Collections.Generic;
using Hydra.Enova;
using Logistyka.Web.Models;
using Logistyka.Web.ViewModel;
using Newtonsoft.Json;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;

namespace Logistyka.Web
{
	public sealed class TaskSettings : JsonSettingsBase<TaskSettings>
	{
		private const string FileName = "TaskLayout.json";
		private static TaskSettings _instance;
		public static TaskSettings Instance => _instance ?? (_instance = Load());

		public readonly List<Row> Rows = new List<Row>();
		public readonly List<Action> Actions = new List<Action>();
		public readonly List<Field> DetailFields = new List<Field>();
		public readonly List<PrefixField> PrefixFields = new List<PrefixField>();
		public readonly List<WorkOrderState> VisibleWorkOrderStates = new List<WorkOrderState>();

		public LotTemplate LotTemplate { get; set; }
		public string LineVisibleExp { get; set; }

		protected override string File => FileName;

		public static TaskSettings Load() => Load(FileName);
	}

	public sealed class TimeRegisterSettings : JsonSettingsBase<TimeRegisterSettings>
	{
		private const string FileName = "TimeRegisterLayout.json";
		private static TimeRegisterSettings _instance;
		public static TimeRegisterSettings Instance => _instance ?? (_instance = Load());

		public string ToDoQtyFormat;

		public List<Field> WokrOrderInfoFields;
		public List<Field> ProcessInfoFields;

		protected override string File => FileName;

		public static TimeRegisterSettings Load() => Load(FileName);

		public string GetToDoQty(TimeSheetData model)
		{
			// With no format configured the result is null, not an empty string; otherwise the
			// pattern is applied to the time-sheet model.
			return string.IsNullOrEmpty(ToDoQtyFormat) ? null : TypeHelper.Format(model, ToDoQtyFormat);
		}
	}
}
