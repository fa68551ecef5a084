/*
 * Holds the state of a step-by-step flow for loading work order lines onto external stands: scan
 * the line, scan the stand, enter a quantity, then confirm. MoveNext validates the current step
 * through Valid and moves CurrentStep forward only on success; StepError reports the same
 * validation as text. Each confirmed entry is queued per employee through QueueStandData. Save
 * groups the queue by stand, calls Load for each stand to create income documents and move the
 * quantities onto the stand, can print a label, and clears the queue only when everything
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Worm.Ui.Core.Reports;

namespace Logistyka.Web.Models
{
    public class LoadStandData : StepData
    {
        /// <summary>
        /// Step numbers in the order that MoveNext walks them through CurrentStep++.
        /// </summary>
        public const Int32 WorkOrderLineStepNo = 1;
        public const Int32 StandStepNo = 2;
        public const Int32 QuantityStepNo = 3;
        public const Int32 LastStepNo = 4;

        private DbSet<Stand> _avaliableStands;

        /// <summary>
        /// Looked up again on each access; when WolId matches nothing, it returns an unsaved
        /// object, so callers test IsNew rather than null.
        /// </summary>
        public WorkOrderLine Wol => WorkOrderLine.Get(WolId) ?? new WorkOrderLine();

        /// <summary>
        /// An empty set when there is no line; otherwise the stands are loaded once and kept in
        /// _avaliableStands.
        /// </summary>
        public DbSet<Stand> AvaliableStands => Wol.IsNew ? new DbSet<Stand>() : _avaliableStands ?? (_avaliableStands = Stand.Load(Wol));

        public Stand Stand => Stand.GetByEan(StandEan) ?? new Stand();

        public Double Quantity { get; set; }

        public Int32 WolId { get; set; }

        public String StandEan { get; set; }

        public Int32 EmployeeId { get; set; }


        #region Constructor & fields

        public LoadStandData() : base(WorkOrderLineStepNo)
        {

        }

        public LoadStandData(Int32 employeeId) : base(WorkOrderLineStepNo)
        {
            EmployeeId = employeeId;
        }

        #endregion


        #region StepData Members

        /// <summary>
        /// Re-runs Valid for the current step, so the text always reflects the present property
        /// values.
        /// </summary>
        public override String StepError => Valid().ToString();

        public override String StepInfo
            =>
                CurrentStep switch
                {
                    WorkOrderLineStepNo => "Odczytaj identyfikator pozycji zlecenia lub Zakończ",
                    StandStepNo => "Odczytaj identyfikator stojaka",
                    QuantityStepNo => "Wprowadź ilość",
                    LastStepNo => "Zapisz i dalej",
                    _ => base.StepInfo
                };

        /// <summary>
        /// Checks only the rules of CurrentStep and collects failures as errors in a fresh Result.
        /// </summary>
        private Result Valid()
        {
            var result = new Result();

            switch (CurrentStep)
            {
                case WorkOrderLineStepNo:
                    if (Wol.IsNew)
                    {
                        result.AddError($"Nie znaleziono zlecenia o Id={ScanedCode}");
                    }
                    break;

                case StandStepNo:
                    var stand = Stand;
                    if (stand.IsNew)
                    {
                        result.AddError($"Nie znaleziono stojaka o EAN={ScanedCode}");
                        break;
                    }

                    // Only stands whose definition is external can be loaded here.
                    if (!stand.Definition.IsExternal)
                    {
                        result.AddError($"Stojak '{stand.Shortcut}' nie jest stojakiem zewnętrznym.");
                        break;
                    }

                    var ai = stand.Definition.Ai;

                    // If the line already has stands, the scanned stand must be one of them. If it
                    // has none, an External stand is accepted as is. An ExternalReturn stand is
                    // accepted only when it has no parent links, and only with a warning. Any
                    // other kind is rejected.
                    if (AvaliableStands.Any())
                    {
                        if (!AvaliableStands.Contains(stand))
                        {
                            result.AddError("Pozycja zlecenia ma przypisany inny stojak.");
                        }
                    }
                    else
                    {
                        if (ai != StandAi.External)
                        {
                            if (ai == StandAi.ExternalReturn)
                            {
                                if (stand.ParentLinks.Any())
                                {
                                    result.AddError("Ten stojak jest przypisany do innej pozycji zlecenia.");
                                }
                                else
                                {
                                    // A warning adds no error, so this step still passes and
                                    // MoveNext advances.
                                    WarningMsg = "Ten stojak nie jest przypisany do tego zlecenia. Zeskanuj kod mistrza, aby zatwierdzić.";
                                }
                            }
                            else
                            {
                                result.AddError("Pozycja zlecenia nie ma przypisanych stojaków, można ja ułożyć tylko stojak Zewnętrzny Zwrotny.");
                            }
                        }
                    }
                    break;
                case QuantityStepNo:
                    // Rejects both zero and negative quantities.
                    if (Quantity <= 0)
                    {
                        result.AddError("Ilość musi być większ od 0");
                    }
                    break;

                // Has no rules, so MoveNext still succeeds here and moves CurrentStep past
                // LastStepNo.
                case LastStepNo:

                    break;
            }

            return result;
        }

        public override void MoveNext()
        {
            // IsValid is stored even on failure, so it always describes the last attempted move.
            IsValid = Valid().Succeed;
            if (IsValid)
            {
                CurrentStep++;
            }
        }

        #endregion

        #region Member methods

        /// <summary>
        /// Reloaded from storage on each access and not cached.
        /// </summary>
        public IEnumerable<QueueStandData> LinesQueue => QueueStandData.Load(EmployeeId);

        public Result SaveLine(Int32 employeeId) => QueueStandData.Save(employeeId, Stand, Wol, Quantity);

        /// <summary>
        /// Stands are processed one by one, and the loop stops at the first failed Load. Stands
        /// loaded before that stay loaded, and the queue is kept. A label is printed for a stand
        /// only after its load succeeded.
        /// </summary>
        public Result Save(Int32 employeeId, Boolean printLabel, String printerName)
        {
            var result = new Result();
            // Each queue entry loads its own Stand, so this grouping depends on how Stand
            // instances compare for equality.
            var standsGrp = LinesQueue.GroupBy(l => l.Stand);
            foreach (var grp in standsGrp)
            {
                var stand = grp.Key;
                result.Append(Load(stand, grp.Select(l => new Tuple<WorkOrderLine, Double>(l.WorkOrderLine, l.Quantity)).ToArray()));
                if (result.Fail)
                {
                    break;
                }

                if (printLabel)
                {
                    result.Append(PrintLabel(stand, printerName));
                }
            }

            if (result.Succeed)
            {
                result.Append(QueueStandData.Clear(employeeId));
            }

            return result;
        }


        /// <summary>
        /// Creates one issue per line, then one input document per work order from the "PW"
        /// definition and its relation to the sales order's definition. It moves each quantity onto
        /// the stand only if every document succeeded. A missing relation definition stops
        /// processing of the remaining work orders.
        /// </summary>
        public static Result Load(Stand stand, Tuple<WorkOrderLine, Double>[] linesQtys)
        {
            var result = new Result();

            // ToList forces every issue to be created before result.Fail is checked, because
            // CreateIncomeIssue reports its errors into the shared result.
            var issues = linesQtys.Select(linesQty => CreateIncomeIssue(linesQty.Item1, linesQty.Item2, result)).ToList();
            if (result.Fail)
            {
                return result;
            }

            foreach (var issGrp in issues.GroupBy(iss => iss.WorkOrder))
            {
                var wo = issGrp.Key;
                var so = wo.SalesOrderDocument;
                var woType = wo.WorkOrderType;
                var pwDef = DocumentDef.Get("PW");
                var relDef = ChildRelationDef.GetRelation(pwDef.Id, so.DocumentDefId);
                if (relDef == null)
                {
                    return result.AddError($"Brak definicji relacji między dokumentami '{pwDef.Shortcut}' i '{so.DocumentDef.Shortcut}'");
                }

                // The work order type is changed before the document is created, so the input
                // document uses the "PW" definition and its relation.
                woType.InputDocumentDef = pwDef;
                woType.InputDocumentRelationDef = relDef;
                var inputResult = HMDocument.CreateIssueInputDocument(new IssueParams(woType, false), issGrp.Select(iss => iss), wo, issGrp.First().Store);

                inputResult.Errors.ForEach(result.Messages.Add);
                if (inputResult.Succeed)
                {
                    var pwl = HMDocument.Get((Int32)inputResult.Data)
                        .Lines.FirstOrDefault();
                    if (pwl != null)
                    {
                        // Overwritten for each work order group, so Data ends up holding the first
                        // line id of the last document that was created.
                        result.Data = pwl.Id;
                    }
                }

                result.Append(inputResult);
            }

            if (result.Succeed)
            {
                foreach (var linesQty in linesQtys)
                {
                    // The source is passed as null, so the quantity is placed onto the stand
                    // without taking it from another stand.
                    result.Append(Stand.Move(null, stand, linesQty.Item1, linesQty.Item2));
                }
            }

            return result;
        }

        private static WorkOrderIssue CreateIncomeIssue(WorkOrderLine workOrderLine, Double quantity, Result result)
        {
            var bomLine = workOrderLine.BOM.ItemLines.FirstOrDefault(il => il.Output);
            var workOrder = workOrderLine.WorkOrder;
            if (bomLine == null)
            {
                result.AddError($"Brak składnika wyjściowego w strukturze '{workOrderLine.BOM.Shortcut}' zlecenia '{workOrder.Shortcut}'");
            }

            // Builds the foreign key from database time as day, hours, minutes, seconds and
            // milliseconds; for example, day 5 at 14:03:07.250 gives "05140307250".
            var foreignKey = $"{Factory.DbNow:ddHHmmssfff}";
            var issue = WorkOrder.CreateIssue(bomLine, (Decimal)quantity, 0, null, foreignKey);

            return issue;
        }

        private Result PrintLabel(Stand stand, String printerName) => stand.QuickPrint("WykazStojakowy", printerName);

        #endregion

    }
}
