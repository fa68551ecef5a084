using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Logistyka.Web.ViewModel;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;
using Worm.Authentication;
using TypedValue = Logistyka.Web.ViewModel.TypedValue;
using Employee = Lorvirix.Manufacture.Business.Employee;

namespace Logistyka.Web.Models.WorkInProgress
{
    /// <summary>
    /// Receives the product of a schedule's process: an output issue of the process's output BOM
    /// line with a lot built by the task lot template from the entered lot items, booked on the
    /// work order's input document into the input store.
    /// </summary>
    public class Issue : Lorvirix.Manufacture.Location.WorkInProgress.Models.WorkInProgress, IUserContext
    {
        private BOMLine _outputLine;
        private decimal? _toIssueQty;

        public Issue() { }

        public Issue(Schedule schedule)
        {
            ScheduleId = schedule.Id;
        }

        public IUser User { get; set; }

        public Employee Employee { get; set; }

        public string InputStoreShortcut { get; set; }

        public string InputDescription { get; set; }

        public string OutputDescription { get; set; }

        /// <summary>
        /// Anchors the read-only table of the issues; its value is never used.
        /// </summary>
        public int FakeIdField { get; set; }

        public LotItemList LotItems { get; set; } = new LotItemList();

        public bool IsClosed { get { return WorkOrder.WorkOrderState == WorkOrderState.Closed; } }

        /// <summary>
        /// The output BOM line of the process (the product it gives).
        /// </summary>
        public BOMLine OutputLine
        {
            get { return _outputLine ?? (_outputLine = RoutingLine.Children.FirstOrDefault(bl => bl.Output)); }
        }

        public IEnumerable<WorkOrderIssue> Issues
        {
            get
            {
                var bomLineId = OutputLine?.Id ?? DbObject.ZeroId;
                return DbObject<WorkOrderIssue>.Where(i => i.BOMLineId == bomLineId).Load();
            }
        }

        /// <summary>
        /// Quantity issued so far on the output line.
        /// </summary>
        public decimal IssueQty
        {
            get { return OutputLine?.IssueQty ?? 0m; }
        }

        /// <summary>
        /// Defaults to what the output line still lacks of its quantity.
        /// </summary>
        public decimal ToIssueQty
        {
            get { return _toIssueQty ?? (OutputLine == null ? 0m : Math.Max(0m, OutputLine.Qty - IssueQty)); }
            set { _toIssueQty = value; }
        }

        /// <summary>
        /// Fills the lot items from the task lot template, with their default values and
        /// visibility worked out on the schedule.
        /// </summary>
        public void SetLotItems()
        {
            LotItems = new LotItemList();
            var template = TaskSettings.Instance.LotTemplate;
            if (template == null)
                return;
            foreach (var item in template.LotItems)
            {
                var lotItem = new TypedValue
                {
                    Id = item.Id,
                    Name = item.Name,
                    MaxLength = item.MaxLength,
                    TypeName = item.TypeName,
                    DefValueExp = item.DefValueExp,
                    VisibleExp = item.VisibleExp
                };
                lotItem.SetDefaultValue(Schedule);
                lotItem.SetIsVisible(Schedule);
                LotItems.Add(lotItem);
            }
        }

        /// <summary>
        /// Every visible lot item must be filled and fit its length.
        /// </summary>
        public Result ValidateLots()
        {
            var result = new Result();
            foreach (var item in LotItems.Where(li => li.IsVisible))
            {
                if (string.IsNullOrEmpty(item.ValueText))
                    result.AddError($"Pole '{item.Name}' musi być wypełnione");
                else if (item.MaxLength > 0 && item.ValueText.Length > item.MaxLength)
                    result.AddError($"Pole '{item.Name}' może mieć najwyżej {item.MaxLength} znaków");
            }
            return result;
        }

        public Result Save()
        {
            var result = new Result();
            if (OutputLine == null)
                return result.AddError("Nie znaleziono produktu w technologii.");

            Store store = null;
            if (!string.IsNullOrEmpty(InputStoreShortcut))
            {
                store = Store.Get(InputStoreShortcut);
                if (store == null)
                    return result.AddError($"Nie znaleziono magazynu '{InputStoreShortcut}'.");
            }

            var template = TaskSettings.Instance.LotTemplate;
            var lot = template != null && template.IsSet ? template.GetLot(this) : null;
            var issue = WorkOrder.CreateIssue(OutputLine, ToIssueQty, 0m, null, lot);
            issue.Description = InputDescription;
            if (store != null)
                issue.StoreId = store.Id;
            result.Append(issue.Save());
            if (result.Fail)
                return result;

            result.Append(HMDocument.CreateIssueInputDocument(new IssueParams(WorkOrder.WorkOrderType), new[] { issue }, WorkOrder, store ?? issue.Store));
            if (result.Fail)
                return result;
            return result.AddInfo($"Przyjęto {OutputLine.Shortcut} {ToIssueQty} {OutputLine.Um}" + (string.IsNullOrEmpty(lot) ? "" : $", partia {lot}"));
        }
    }
}
