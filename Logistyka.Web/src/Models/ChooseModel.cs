/*
 * Builds the list of an employee's still-open work entries (labor records, time sheets or both)
 * that the user can pick from instead of starting a new one. The constructor fills Items straight
 * away, based on Settings.Instance.RcpMode and the flags in Settings.AllowConcurrentOperations.
 * Each open record becomes a ChooseModelItem in a SortedSet ordered by ChooseModelItemComparator.
 * When the mode's concurrency check fails, or the mode matches none of the cases, Items stays
 * empty.
 */
using System;
using System.Collections.Generic;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.Models
{
    /// <summary>
    /// Orders items by start date, then type, then Id. The SortedSet treats a zero result as a
    /// duplicate, so two items with the same start date, type and Id keep only the first one added.
    /// </summary>
    public class ChooseModelItemComparator : IComparer<ChooseModelItem>
    {
        public int Compare(ChooseModelItem x, ChooseModelItem y)
        {
            var result = x.StartDate.CompareTo(y.StartDate);
            if (result != 0)
                return result;
            // Type is an enum, so ties on start date are broken by its underlying numeric value.
            result = x.Type.CompareTo(y.Type);
            if (result != 0)
                return result;
            return x.Id.CompareTo(y.Id);
        }
    }

    public class ChooseModel
    {
        /// <summary>
        /// Employee id used to filter both record kinds by EmployeeId; also used to resolve
        /// EmployeeName.
        /// </summary>
        public readonly int? Id;

        public string EmployeeName
        {
            // The employee is looked up again on every read; the result is not cached.
            get { return DbObject<Employee>.GetOrCreate(Id).ToString(); }
        }

        public string Info = "Wybierz z listy lub \n zacznij nowy";

        /// <summary>
        /// The comparator passed here is what decides which items count as equal, so it defines
        /// both the order and the de-duplication.
        /// </summary>
        public readonly SortedSet<ChooseModelItem> Items = new SortedSet<ChooseModelItem>(new ChooseModelItemComparator());

        public ChooseModel(int? id)
        {
            Id = id;

            // Items is complete once the constructor returns; nothing reloads it later.
            LoadItems();
        }

        private void LoadItems()
        {
            // The combined case matches only when RcpMode is exactly TimeSheet | Labor, so each
            // mode value reaches at most one branch.
            switch (Settings.Instance.RcpMode)
            {
                case RcpMode.Labor:
                    // Single-mode branches test just one bit of the flags, so other bits being set
                    // does not matter here.
                    if ((Settings.AllowConcurrentOperations & Operations.MultipleRoutingProcesses) != 0)
                    {
                        // FinishDate == null keeps only entries that have not been finished.
                        var labors = EmployeeLabor.Where(el => el.EmployeeId == Id && el.FinishDate==null).AsEnumerable();
                        AddItems(labors);
                    }
                    break;
                case RcpMode.TimeSheet:
                    if ((Settings.AllowConcurrentOperations & Operations.MultipleProcesses) != 0)
                    {
                        var sheets = EmployeeTimeSheet.Where(el => el.EmployeeId == Id && el.FinishDate == null).AsEnumerable();
                        AddItems(sheets);
                    }
                    break;
                case RcpMode.TimeSheet | RcpMode.Labor:
                    // Unlike the single-mode cases, this requires AllowConcurrentOperations to
                    // equal MultipleOperations exactly; any other combination leaves the list
                    // empty.
                    if (Settings.AllowConcurrentOperations == Operations.MultipleOperations)
                    {
                        var labors = EmployeeLabor.Where(el => el.EmployeeId == Id && el.FinishDate == null).AsEnumerable();
                        var sheets = EmployeeTimeSheet.Where(el => el.EmployeeId == Id && el.FinishDate == null).AsEnumerable();
                        AddItems(labors);
                        AddItems(sheets);
                    }
                    break;
            }
        }

        /// <summary>
        /// Labor items take their process from the routing line and show the work order shortcut as
        /// extra info.
        /// </summary>
        private void AddItems(IEnumerable<EmployeeLabor> labors)
        {
            foreach (var labor in labors)
            {
                Items.Add(new ChooseModelItem(LaborType.Labor)
                {
                    Id = labor.Id,
                    ProcessId = labor.RoutingLine.Id,
                    Name = GetName(labor.RoutingLine.Process),
                    AdditionalInfo = labor.WorkOrderShortcut,
                    StartDate = labor.StartDate,
                    MachineId = labor.MachineId
                });
            }
        }

        private void AddItems(IEnumerable<EmployeeTimeSheet> sheets)
        {
            foreach (var sheet in sheets)
            {
                // Time sheet items show the machine name as extra info; it is null when the sheet
                // has no machine.
                Items.Add(new ChooseModelItem(LaborType.TimeSheet)
                {
                    Id = sheet.Id,
                    ProcessId = sheet.Process.Id,
                    Name = GetName(sheet.Process),
                    AdditionalInfo = sheet.Machine?.Name,
                    StartDate = sheet.StartDate,
                    MachineId = sheet.MachineId
                });
            }
        }

        /// <summary>
        /// For example, a process with Shortcut "A1" and Name "Cut" gives "A1 (Cut)".
        /// </summary>
        private static string GetName(Process process)
        {
            return process.Shortcut + " (" + process.Name + ")";
        }
    }

    public class ChooseModelItem
    {
        /// <summary>
        /// Set only in the constructor; the comparator and ToString both depend on it.
        /// </summary>
        public readonly LaborType Type;

        public int Id;
        public int ProcessId;
        public int? MachineId;
        public string Name;
        public string AdditionalInfo;
        public DateTime StartDate;

        public ChooseModelItem(LaborType type)
        {
            Type = type;
        }

        public override string ToString()
        {
            // The joining word is picked by Type, so labor items read as order info and time sheet
            // items as machine info.
            return Name + (Type == LaborType.Labor ? " zlecenie " : " maszyna ") + AdditionalInfo;
        }
    }
}
