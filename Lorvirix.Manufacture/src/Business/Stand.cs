/*
 * Stojak (rack) with its EAN: the products loaded on it for work order lines, the lines it is
 * assigned to and the documents it left with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Enova;
using Worm;
using Worm.Ui.Core.Reports;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("Stand")]
    public class Stand : ManufactureObject<Stand>
    {
        private StandDefinition _definition;
        private Article _article;

        [DbField(50, FieldFlags.Indexed)]
        public string Shortcut { get; set; }

        [DbField(50, FieldFlags.Indexed)]
        public string Ean { get; set; }

        [DbField]
        public int DefinitionId { get; set; }

        /// <summary>
        /// The ERP article of the rack itself (racks that leave with the goods are issued).
        /// </summary>
        [DbField]
        public int ArticleId { get; set; }

        public StandDefinition Definition
        {
            get => _definition ?? (_definition = DbObject<StandDefinition>.GetOrCreate(DefinitionId));
            set { DefinitionId = value?.Id ?? ZeroId; _definition = value; }
        }

        public Article Article
        {
            get => _article ?? (_article = DbObject<Article>.Get(ArticleId));
            set { ArticleId = value?.Id ?? ZeroId; _article = value; }
        }

        public bool ArticleExists()
        {
            return Article != null;
        }

        /// <summary>
        /// The loads on the stand that are not dumped.
        /// </summary>
        public DbSet<StandOperation> Stocks => IsNew ? new DbSet<StandOperation>() : DbObject<StandOperation>.Where(o => o.StandId == Id && !o.IsDumped).Load();

        /// <summary>
        /// The links of the work order lines that the stand is assigned to.
        /// </summary>
        public DbSet<Link> ParentLinks => IsNew
            ? new DbSet<Link>()
            : DbObject<Link>.Where(l => l.BusinessObjectChild == BusinessObject.Stand && l.BusinessObjectParent == BusinessObject.WorkOrderLine && l.ChildId == Id).Load();

        public static Stand GetByEan(string ean)
        {
            if (string.IsNullOrWhiteSpace(ean))
                return null;
            var code = ean.Trim();
            return DbObject<Stand>.Get(s => s.Ean == code);
        }

        /// <summary>
        /// The stands assigned to the work order line.
        /// </summary>
        public static DbSet<Stand> Load(WorkOrderLine workOrderLine)
        {
            var lineId = workOrderLine?.Id ?? ZeroId;
            var standIds = DbObject<Link>.Where(l => l.BusinessObjectChild == BusinessObject.Stand && l.BusinessObjectParent == BusinessObject.WorkOrderLine && l.ParentId == lineId)
                .Load().Select(l => l.ChildId).Distinct().ToArray();
            return standIds.Any() ? DbObject<Stand>.WhereIn(s => s.Id, standIds).Load() : new DbSet<Stand>();
        }

        /// <summary>
        /// Moves a quantity of the work order line's product from one stand to another: without
        /// a source it is loaded from production, without a target it is taken off. The target
        /// becomes assigned to the line.
        /// </summary>
        public static Result Move(Stand from, Stand to, WorkOrderLine workOrderLine, double quantity)
        {
            var result = new Result();
            if (workOrderLine == null || workOrderLine.IsNew)
                return result.AddError("Nie wskazano pozycji zlecenia.");
            if (quantity <= 0)
                return result.AddError("Ilość na stojaku musi być większa od zera.");
            if (from == null && to == null)
                return result.AddError("Nie wskazano stojaka.");
            var date = Factory.DbNow;
            if (from != null)
            {
                var lineId = workOrderLine.Id;
                var loads = from.Stocks.Where(o => o.WorkOrderLineId == lineId).OrderBy(o => o.Id).ToList();
                if (loads.Sum(o => o.Quantity) < quantity)
                    return result.AddError($"Na stojaku {from.Shortcut} jest mniej niż {quantity} pozycji zlecenia {workOrderLine.WorkOrderShortcut}.");
                var rest = quantity;
                foreach (var load in loads)
                {
                    var taken = Math.Min(load.Quantity, rest);
                    load.Quantity -= taken;
                    load.IsDumped = load.Quantity <= 0;
                    rest -= taken;
                    result.Append(load.Save());
                    if (rest <= 0)
                        break;
                }
            }
            if (to != null && result.Succeed)
            {
                if (to.IsNew)
                    return result.AddError("Nie znaleziono stojaka.");
                result.Append(new StandOperation { StandId = to.Id, WorkOrderLineId = workOrderLine.Id, Quantity = quantity, Date = date }.Save());
                var toId = to.Id;
                var wolId = workOrderLine.Id;
                if (!to.ParentLinks.Any(l => l.ParentId == wolId))
                    result.Append(Link.CreateLink(BusinessObject.WorkOrderLine, BusinessObject.Stand, wolId, toId, null, null));
            }
            return result;
        }

        /// <summary>
        /// Links the stand with the document line it left with, for the quantity.
        /// </summary>
        public Result AddAssignedLink(StoreDocumentLine documentLine, int quantity)
        {
            if (documentLine == null)
                return new Result().AddError($"Brak pozycji dokumentu dla stojaka {Shortcut}.");
            return Link.CreateLink(BusinessObject.StoreDocumentLine, BusinessObject.Stand, documentLine.Id, Id, quantity, Shortcut);
        }

        public Result QuickPrint(string reportName, string printerName = null, IEnumerable<string[]> parameters = null, int? copies = null)
        {
            return ReportHelper.QuickPrint(this, reportName, printerName, parameters, copies);
        }

        public override void Clear()
        {
            base.Clear();
            _definition = null;
            _article = null;
        }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
