/*
 * Models one line of a paint campaign, persisted through DbField properties: a quantity of a work
 * order line scheduled for painting, with counts of ok, second and scrap pieces. Related records
 * (schedule, work order line, sales order line, scrap entries, feature sets) are loaded on first
 * access and then kept in private fields for the life of the instance. Square-metre figures and
 * material usage are derived from the sales order line's unit rates and from the work order line's
 * issues. The static GetQueueQty totals what all lines of one work order line hold.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Core;
using Hydra.Enova;
using Microsoft.Win32;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;
using Worm.Core;
using Worm.Features;
using Lorvirix.Manufacture.Location;

namespace Lorvirix.Priroren
{
	public class PaintLine : PaintItemBase<PaintLine>
	{
		private DbSet<PaintScrap> _scraps;
		private int? _loadScrapQty;
		private int? _usableScrapQty;
		private WorkOrderLine _workOrderLine;
		private Schedule _schedule;
		private List<WorkOrderIssue> _outIssues;
		public int? _boxQty;
		private IFeatureSet _salesLineFeatures;
		private IFeatureSet _articleFeatures;
		private double? _lDim;
		private double? _hDim;

		public PaintLine()
		{
		}

		/// <summary>
		/// Setting Schedule also sets ScheduleId, WorkOrderLine and WorkOrderLineId, so a line
		/// built here needs no separate work order line assignment.
		/// </summary>
		public PaintLine(PaintCampaign campaign, int ordinalNo, Schedule schedule, bool isInternal)
			: base(campaign, ordinalNo)
		{
			Schedule = schedule;
			IsInternal = isInternal;
		}

		[DbField(FieldFlags.Required | FieldFlags.ForeignKey)]
		public int WorkOrderLineId { get; set; }

		[DbField(FieldFlags.Required | FieldFlags.ForeignKey)]
		public int ScheduleId { get; set; }

		[DbField]
		public bool IsInternal { get; set; }

		[DbField]
		public bool IsDone { get; set; }

		[DbField]
		public int Quantity { get; set; }

		[DbField]
		public int OkQty { get; set; }

		[DbField]
		public int SecondQty { get; set; }

		[DbField]
		public int ScrapQty { get; set; }

		[DbField(FieldFlags.Nullable)]
		public DateTime? FinishDate { get; set; }

		[UsedImplicitly]
		public DbSet<PaintScrap> Scraps
		{
			get
			{
				// Loaded once per instance, so scrap rows saved later are not seen through this
				// object.
				return _scraps ?? (_scraps = DbObject<PaintScrap>.Where(paintScrap => paintScrap.LineId == Id).Load());
			}
		}

		[UsedImplicitly]
		public int LoadScrapQty
		{
			get
			{
				// Summed once and cached, so LoadScrapQty and UsableScrapQty reflect Scraps as
				// first loaded.
				if (!_loadScrapQty.HasValue)
					_loadScrapQty = Scraps.Where(sc => sc.Type == PaintScrapType.Load).Sum(sc => sc.Quantity);
				return _loadScrapQty.Value;
			}
		}

		[UsedImplicitly]
		public int UsableScrapQty
		{
			get
			{
				if (!_usableScrapQty.HasValue)
					_usableScrapQty = Scraps.Where(sc => sc.Type == PaintScrapType.LoadUsable).Sum(sc => sc.Quantity);
				return _usableScrapQty.Value;
			}
		}

		[UsedImplicitly]
		public int OkPrevQty
		{
			get
			{
				// Earlier lines are those with a smaller Id on the same work order line; this is
				// queried on every access, not cached.
				return DbObject<PaintLine>.Where(pl => pl.Id < Id && pl.WorkOrderLineId == WorkOrderLineId).Load().Sum(pl => pl.OkQty);
			}
		}

		public override WorkOrderLine WorkOrderLine
		{
			get
			{
				return _workOrderLine ?? (_workOrderLine = DbObject<WorkOrderLine>.Get(WorkOrderLineId));
			}
			set
			{
				_workOrderLine = value;
				WorkOrderLineId = _workOrderLine?.Id ?? DbObject.ZeroId;
			}
		}

		public Schedule Schedule
		{
			get
			{
				return _schedule ?? (_schedule = DbObject<Schedule>.Get(ScheduleId));
			}
			private set
			{
				_schedule = value;
				ScheduleId = _schedule?.Id ?? DbObject.ZeroId;
				// Keeps the work order line in step with the schedule; a null schedule sets both
				// ids to ZeroId.
				WorkOrderLine = _schedule?.WorkOrderLine;
			}
		}

		private SalesOrderLine SalesOrderLine
		{
			get { return (WorkOrderLine ?? new WorkOrderLine()).SalesOrderLine; }
		}

		public string SalesOrderShortcut
		{
			get { return string.Format("{0}({1})", SalesOrderLine.MainDocument.Shortcut, SalesOrderLine.OrdinalNo); }
		}

		public int TotalQty
		{
			get { return OkQty + SecondQty + ScrapQty; }
		}

		public double OkM2
		{
			get { return CalcQuantity(OkQty, "szt", "m2"); }
		}

		public double ScrapM2
		{
			get { return CalcQuantity(ScrapQty, "szt", "m2"); }
		}

		public double SecondM2
		{
			get { return CalcQuantity(SecondQty, "szt", "m2"); }
		}

		private List<WorkOrderIssue> OutIssues
		{
			get
			{
				return _outIssues ?? (_outIssues = WorkOrderLine.Issues.Where(iss => iss.Output).ToList());
			}
		}

		[UsedImplicitly]
		public double IssuePaintQty
		{
			get
			{
				// Each of the three Issue...Qty properties sums IssueQty of input issues for the
				// campaign's matching item, and returns 0 when the campaign has no such item set.
				var paintItemId = Campaign.PaintItemId;
				if (!paintItemId.HasValue)
					return 0d;
				return Convert.ToDouble(WorkOrderLine.Issues
					.Where(iss => iss.Input && iss.ItemId == paintItemId)
					.Sum(iss => iss.IssueQty));
			}
		}

		[UsedImplicitly]
		public double IssueActiveQty
		{
			get
			{
				var activatorItemId = Campaign.ActivatorItemId;
				if (!activatorItemId.HasValue)
					return 0d;
				return Convert.ToDouble(WorkOrderLine.Issues
					.Where(iss => iss.Input && iss.ItemId == activatorItemId)
					.Sum(iss => iss.IssueQty));
			}
		}

		[UsedImplicitly]
		public double IssueThinnerQty
		{
			get
			{
				var thinnerItemId = Campaign.ThinnerItemId;
				if (!thinnerItemId.HasValue)
					return 0d;
				return Convert.ToDouble(WorkOrderLine.Issues
					.Where(iss => iss.Input && iss.ItemId == thinnerItemId)
					.Sum(iss => iss.IssueQty));
			}
		}

		public int ToDoQty
		{
			get
			{
				// Internal lines also subtract ok pieces from earlier lines; e.g. Quantity 100,
				// OkQty 30, OkPrevQty 50 gives 20, and any result below zero becomes 0.
				var toDo = Quantity - (OkQty + (IsInternal ? OkPrevQty : 0));
				return toDo > 0 ? toDo : 0;
			}
		}

		public int BoxQty
		{
			get
			{
				if (!_boxQty.HasValue)
				{
					// Counts output issues whose category feature is 1 and whose complete feature
					// is true; missing values count as 0 and false. Computed once per instance.
					_boxQty = OutIssues.Count(iss =>
						Convert.ToInt32(iss.Features[PaintBase<PaintLine>.CategoryFeatDef].Value ?? 0) == 1
						&& (bool)(iss.Features[PaintBase<PaintLine>.CompleteFeatDef].Value ?? false));
				}
				return _boxQty.Value;
			}
		}

		public DbSet<WorkOrderIssue> Issues
		{
			get
			{
				// Keeps only issues whose paint line feature holds this line's Id; a missing
				// feature compares as 0.
				return new DbSet<WorkOrderIssue>(
					WorkOrderLine.Issues.Where(iss => Convert.ToInt32(iss.Features[PaintBase<PaintLine>.PaintLineIdFeatDef].Value ?? 0) == Id),
					null);
			}
		}

		public double Thickness
		{
			get
			{
				var thickness = SalesOrderLine.Article.WeightNetValue / 2.5;
				return Math.Round(thickness, 3) == 3.152 ? 3.15 : thickness;
			}
		}

		private IFeatureSet SalesLineNativeFeatures
		{
			get { return _salesLineFeatures ?? (_salesLineFeatures = SalesOrderLine.NativeFeatures); }
		}

		private IFeatureSet ArticleNativeFeatures
		{
			get { return _articleFeatures ?? (_articleFeatures = SalesOrderLine.Article.NativeFeatures); }
		}

		public double LDim
		{
			get
			{
				if (!_lDim.HasValue)
				{
					// Internal lines take the dimension from the article's features, others from
					// the sales line's; a missing value gives 0, and the result is cached after
					// the first read.
					var value = IsInternal ? ArticleNativeFeatures["Długość"].Value : SalesLineNativeFeatures["un_LDim"].Value;
					_lDim = (double)(value ?? 0d);
				}
				return _lDim.Value;
			}
		}

		public double HDim
		{
			get
			{
				var value = IsInternal ? ArticleNativeFeatures["Szerokość"].Value : SalesLineNativeFeatures["un_HDim"].Value;
				if (!_hDim.HasValue)
					_hDim = (double)(value ?? 0d);
				return _hDim.Value;
			}
		}

		public double GetQuantity(string destUm)
		{
			var line = SalesOrderLine;
			var (firstRate, secondRate) = LotGroup.GetRate(line, destUm);
			// When units differ, the sales quantity is scaled by firstRate/secondRate, e.g. 10
			// with rates (2, 1) gives 20; a zero divisor returns 0 even when units match.
			var multiplier = line.Um != destUm ? firstRate : secondRate;
			var divisor = line.Um != destUm ? secondRate : firstRate;
			if (divisor == 0)
				return 0d;
			if (line.Um == destUm)
				return line.Quantity;
			return Convert.ToDouble((decimal)line.Quantity * multiplier / divisor);
		}

		public double CalcQuantity(int quantity, string inputUm, string outUm)
		{
			var line = SalesOrderLine;
			// Without unit rates on the article, the sales quantity is spread over the piece-count
			// feature: 50 over 100 pieces with quantity 10 gives 5, and zero pieces gives 0.
			if (!WorkOrderLine.Item.Article.UmRates.Any())
			{
				double lineQty = line.Quantity;
				var pieces = Convert.ToInt32(line.NativeFeatures["Ilość SZT"].Value ?? 0);
				if (pieces == 0)
					return 0d;
				return lineQty / pieces * quantity;
			}
			// Otherwise the ratio of the line's quantity in outUm to its quantity in inputUm
			// scales the given piece count.
			var outQty = GetQuantity(outUm);
			var inputQty = GetQuantity(inputUm);
			if (inputQty == 0)
				return 0d;
			return outQty / inputQty * quantity;
		}

		protected override void OnAfterDelete(Result result)
		{
			// Scrap entries are removed only after a successful delete, and their outcome is
			// merged into the same Result.
			if (result.Succeed)
				result.Append(Scraps.Delete());
			base.OnAfterDelete(result);
		}

		public static int GetQueueQty(WorkOrderLine workOrderLine)
		{
			// Done lines count their OkQty capped at Quantity, open lines count the full Quantity;
			// e.g. a done line with Quantity 10 and OkQty 12 adds 10.
			return DbObject<PaintLine>.Where(pl => pl.WorkOrderLineId == workOrderLine.Id).Load()
				.Sum(pl => pl.IsDone ? (pl.OkQty < pl.Quantity ? pl.OkQty : pl.Quantity) : pl.Quantity);
		}
	}
}
