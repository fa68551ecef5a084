/*
 * Paczka (box, pallet) of a work order line's product: its items and lots, its readings at work
 * centers and the work of employees registered on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Worm;
using Worm.Ui.Core.Reports;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("Package")]
    public class Package : ManufactureObject<Package>
    {
        private WorkOrderLine _workOrderLine;
        private RoutingLine _parent;
        private DbSet<PackageItem> _items;

        public Package()
        {
        }

        public Package(PackageType type)
        {
            Type = type;
        }

        /// <summary>
        /// Indexed because GetOrCreate and OnBeforeSave look packages up by it; it must be present,
        /// and it must be unique when a package is first saved.
        /// </summary>
        [DbField(50, FieldFlags.Indexed)]
        public string Shortcut { get; set; }

        [DbField]
        public PackageType Type { get; set; }

        [DbField(FieldFlags.Indexed)]
        public int WorkOrderLineId { get; set; }

        /// <summary>
        /// The routing line whose operations (its RoutingChildren) are done on the package.
        /// </summary>
        [DbField]
        public int ParentId { get; set; }

        /// <summary>
        /// Stored with four decimals, as is Weight.
        /// </summary>
        [DbField(18, 4)]
        public decimal Quantity { get; set; }

        /// <summary>
        /// Read copies this value into each PackageRead, so a reading keeps the weight the package
        /// had when it was read.
        /// </summary>
        [DbField(18, 4)]
        public decimal Weight { get; set; }

        /// <summary>
        /// Setting the work order line takes the first operation of its routing as the parent.
        /// </summary>
        public WorkOrderLine WorkOrderLine
        {
            get => _workOrderLine ?? (_workOrderLine = DbObject<WorkOrderLine>.Get(WorkOrderLineId));
            set
            {
                WorkOrderLineId = value?.Id ?? ZeroId;
                _workOrderLine = value;
                // Runs only when no parent is set yet, so an existing parent is never replaced; it
                // takes the first routing line with ParentId zero, and leaves ParentId zero when
                // the line has none.
                if (value != null && ParentId == ZeroId)
                    Parent = value.RoutingLines.FirstOrDefault(rl => rl.ParentId == ZeroId);
            }
        }

        /// <summary>
        /// The parent routing line; a new one when the package has none.
        /// </summary>
        public RoutingLine Parent
        {
            // With ParentId zero this gives an unsaved routing line, and that line is cached, so
            // each later read returns the same object.
            get => _parent ?? (_parent = DbObject<RoutingLine>.GetOrCreate(ParentId));
            set { ParentId = value?.Id ?? ZeroId; _parent = value; }
        }

        /// <summary>
        /// Cached, so items added to a new package's empty set stay there until OnAfterSave gives
        /// them the package id and saves them.
        /// </summary>
        public DbSet<PackageItem> Items => _items ?? (_items = IsNew
            ? new DbSet<PackageItem>()
            : DbObject<PackageItem>.Where(i => i.PackageId == Id).Load());

        /// <summary>
        /// Not cached: each read queries again, so it includes issues saved since the last read.
        /// </summary>
        public DbSet<PackageIssue> Issues => IsNew ? new DbSet<PackageIssue>() : DbObject<PackageIssue>.Where(i => i.PackageId == Id).Load();

        /// <summary>
        /// Not cached, so Read checks duplicates against the readings stored now.
        /// </summary>
        public DbSet<PackageRead> Readings => IsNew ? new DbSet<PackageRead>() : DbObject<PackageRead>.Where(r => r.PackageId == Id).Load();

        /// <summary>
        /// Returns an unsaved package when no package has the shortcut; Read and Issue reject such
        /// a package because IsNew is still true.
        /// </summary>
        public static Package GetOrCreate(string shortcut)
        {
            return DbObject<Package>.Get(p => p.Shortcut == shortcut) ?? new Package { Shortcut = shortcut };
        }

        /// <summary>
        /// Registers the reading of the package at the work center; a package is read once at a
        /// work center.
        /// </summary>
        public Result Read(WorkCenter workCenter, DateTime date)
        {
            var result = new Result();
            // Checks run in order, and the first failure returns at once: unknown package, then
            // missing work center, then a repeated reading.
            if (IsNew)
                return result.AddError($"Nie znaleziono paczki {Shortcut}.");
            if (workCenter == null)
                return result.AddError("Nie wybrano gniazda odczytu paczki.");
            // One reading per work center whatever the date, so reading the same package at the
            // same work center a second time fails even on another day.
            if (Readings.Any(r => r.WorkCenterId == workCenter.Id))
                return result.AddError($"Paczka {Shortcut} została już odczytana na stanowisku {workCenter.Name}.");
            var read = new PackageRead { PackageId = Id, WorkCenterId = workCenter.Id, ReadDate = date, Weight = Weight };
            return result.Append(read.Save());
        }

        /// <summary>
        /// Registers the employee's work on an operation of the package: the work order labor of
        /// the operation with his part (quantity, scrap), and the package's issue that ties them.
        /// </summary>
        public Result Issue(Employee employee, RoutingLine routingLine, DateTime date, decimal? quantity, decimal? scrapQty)
        {
            var result = new Result();
            if (IsNew)
                return result.AddError($"Nie znaleziono paczki {Shortcut}.");
            if (employee == null || employee.IsNew)
                return result.AddError("Nie wybrano pracownika.");
            if (routingLine == null || routingLine.IsNew)
                return result.AddError($"Nie znaleziono operacji paczki {Shortcut}.");
            // A null quantity counts as zero: quantity null with scrap 2 gives labor 0 and scrap
            // 2, while -1 in either one is rejected.
            if ((quantity ?? 0) < 0 || (scrapQty ?? 0) < 0)
                return result.AddError("Ilość nie może być ujemna.");

            var labor = new WorkOrderLabor
            {
                RoutingLine = routingLine,
                StartDate = date,
                FinishDate = date,
                LaborQty = quantity ?? 0,
                ScrapQty = scrapQty ?? 0,
                Um = routingLine.Um
            };
            // ShiftDate keeps only the day of the date, and Description holds the package
            // shortcut, so the employee labor shows which package it came from.
            var employeeLabor = new EmployeeLabor
            {
                Employee = employee,
                RoutingLine = routingLine,
                WorkCenterId = routingLine.WorkCenterId,
                StartDate = date,
                FinishDate = date,
                ShiftDate = date.Date,
                Quantity = quantity ?? 0,
                ScrapQty = scrapQty ?? 0,
                Description = Shortcut
            };
            // The employee labor goes into the labor's collection, and both are saved through
            // labor.Save.
            labor.EmployeeLabors.Add(employeeLabor);
            result.Append(labor.Save());
            // The issue reads employeeLabor.Id, so it is built only after the labor save succeeds;
            // on failure no issue is written.
            if (result.Fail)
                return result;
            var issue = new PackageIssue
            {
                PackageId = Id,
                EmployeeId = employee.Id,
                EmployeeLaborId = employeeLabor.Id,
                WorkCenterId = routingLine.WorkCenterId,
                IssueDate = date
            };
            return result.Append(issue.Save());
        }

        public Result QuickPrint(string reportName, string printerName = null, IEnumerable<string[]> parameters = null, int? copies = null)
        {
            return ReportHelper.QuickPrint(this, reportName, printerName, parameters, copies);
        }

        public override void Clear()
        {
            base.Clear();
            _workOrderLine = null;
            _parent = null;
            _items = null;
        }

        /// <summary>
        /// Shortcut uniqueness is checked only on insert, so changing the shortcut of a saved
        /// package is not checked here.
        /// </summary>
        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            if (string.IsNullOrWhiteSpace(Shortcut))
                result.AddError(nameof(Shortcut), "Paczka musi mieć numer.");
            else if (IsNew && DbObject<Package>.Where(p => p.Shortcut == Shortcut).Any())
                result.AddError(nameof(Shortcut), $"Paczka {Shortcut} już istnieje.");
        }

        protected override void OnAfterSave(Result result)
        {
            base.OnAfterSave(result);
            // A null cache means Items was never read, so no items were changed and none are
            // saved.
            if (_items == null)
                return;
            foreach (var item in _items)
            {
                // The package id exists only after its own save, so items of a new package get it
                // here.
                item.PackageId = Id;
                result.Append(item.Save());
            }
        }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
