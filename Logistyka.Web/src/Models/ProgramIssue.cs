/*
 * Stores a numbered issue for a program shortcut together with its lines. Each new issue gets the
 * next number for its shortcut. Lines added with AddLine stay in the cached set and are written
 * after the issue itself is saved, each stamped with the issue's Id.
 */
using System;
using System.Linq;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;
using Worm.Authentication;

namespace Logistyka.Web.Models
{
    public class ProgramIssue : AuthorizedObject<ProgramIssue>
    {
        private DbSet<ProgramIssueLine> _lines;
        public ProgramIssue()
        {
        }

        public ProgramIssue(string shortcut, int sheetQty, string fam, decimal usableArea)
        {
            Shortcut = shortcut;
            SheetQty = sheetQty;
            // Numbers continue per shortcut: with issues 1 to 3 already saved, the new one gets 4.
            IssueNo = GetLastIssue() + 1;
            Fam = fam;
            UsableArea = usableArea;
        }

        /// <summary>
        /// Shortcut and IssueNo together form the key.
        /// </summary>
        [DbField(FieldFlags.KeyField)]
        public string Shortcut { get; set; }

        [DbField(FieldFlags.KeyField)]
        public int IssueNo { get; set; }

        [DbField]
        public int SheetQty { get; set; }

        [DbField]
        public decimal UsableArea { get; set; }

        [DbField]
        public string Fam { get; set; }

        [DbField(FieldFlags.System)]
        public DateTime? IssueDate { get; set; }

        /// <summary>
        /// Loaded once by matching IssueId to this issue's Id and then cached; AddLine appends to
        /// this cached set.
        /// </summary>
        public DbSet<ProgramIssueLine> Lines => _lines ?? (_lines = DbObject<ProgramIssueLine>.Where(programIssueLine => programIssueLine.IssueId == Id).Load());

        private int GetLastIssue()
        {
            return DbObject<ProgramIssue>.Where(pi => pi.Shortcut == Shortcut).Max(pi => pi.IssueNo);
        }

        public void AddLine(Schedule schedule, WorkOrderLabor labor)
        {
            Lines.Add(new ProgramIssueLine(schedule, labor));
        }

        protected override void OnAfterSave(Result result)
        {
            foreach (var line in Lines)
            {
                // The Id is known only after the issue is saved, so lines are linked here rather
                // than in AddLine.
                line.IssueId = Id;
                line.Save();
            }
            base.OnAfterSave(result);
        }
    }
}
