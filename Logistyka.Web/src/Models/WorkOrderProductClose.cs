/*
 * Closes a product work order (type ZP) after the operator enters real consumption and scrap per
 * line. Save first rejects any line whose consumption is below the structure quantity. It then
 * posts extra consumption as a difference document and scrap as scrap issues. Only when both
 * succeed does it call the base close. Both documents draw lots from the work-in-progress store in
 * earliest-expiry order through the base SetLots. MoveNext stores the edited quantities when
 * leaving the edit step.
 */
using System;
using System.Linq;
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Controllers;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;

namespace Logistyka.Web.Models
{
    public class WorkOrderProductClose : WorkOrderClose
    {
        public WorkOrderProductClose()
        {
            // Fixing the type to ZP means step-one validation in the base requires the scanned
            // order's type symbol to be ZP and runs the article barcode check.
            DocumentType = ProductDocumnetTypePwt;
        }

        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    // Only the line-list step gets its own prompt; every other step, including
                    // order scanning, keeps the base text.
                    case LastStepNo:
                        return "Wybierz pozycję lub Zapisz";

                }
                return base.StepInfo;
            }

        }

        public override void MoveNext()
        {
            if (IsEditStep)
            {
                // Leaving the edit step stores the entered quantities and goes back to the line
                // list, step 2, without running the base step logic.
                SetIssueQuantity(this.RealIssueQty, this.RealScrapIssueQty);
                CurrentStep = LastStepNo;
                return;
            }
            base.MoveNext();
        }

        public override Worm.Result Save()
        {
            var result = new Worm.Result();
            // Every short line adds its own error, so all offending components are reported
            // together rather than stopping at the first.
            foreach (var line in Lines)
            {
                // Consumption may not fall below the structure-based quantity; extra usage is
                // allowed and posted as a difference document.
                if (line.RealIssueQty < line.ToIssueQty)
                {
                    result.AddError(
                        $"Wprowadzona ilość zużyta składnika {line.Item.Shortcut} jest mniejsza, niż ilość rozliczona na podstawie struktury.");
                }
            }
            if (result.Succeed)
            {
                // Both documents are attempted before the close itself, so closing only runs once
                // they succeeded.
                result.Append(CreateWdprDoc());
                if (result.Succeed)
                {
                    result.Append(CreateScrapDocument());
                }
            }
            if (result.Succeed)
            {
                result.Append(base.Save());
            }
            return result;
        }

        private Worm.Result CreateScrapDocument()
        {
            var result = new Result();
            // Lines with zero scrap are skipped; if none have scrap, no issues or scrap document
            // are created and the result stays successful.
            var lines = Lines
                .Where(l => l.RealScrapIssueQty > 0).ToArray();
            if (lines.Any())
            {
                var issues = lines
                    .Select(l =>
                    {
                        var bomLine = l.BomLine;
                        // The issue carries zero consumed quantity and the whole amount as scrap.
                        // SetLots assigns lots for that scrap amount and saves the issue,
                        // recording any stock shortage in the shared result.
                        var issue = CreateIssue(bomLine, 0, l.RealScrapIssueQty);
                        SetLots(bomLine, result, l.RealScrapIssueQty, issue);
                        return issue;
                    }).ToArray();

                // A shortage on any single scrap line stops the scrap document for all lines.
                if (result.Succeed)
                {
                    result.Append(WorkOrderClose.CreateScrapDocument(issues, this.WorkOrder));
                }
            }
            return result;
        }

        private Worm.Result CreateWdprDoc()
        {
            var result = new Worm.Result();
            // Only over-consumption is posted. For example, structure quantity 10 and entered 12
            // give a document line of quantity 2, while entered 10 gives no line.
            var lines = Lines
                .Where(l => l.ToIssueQty < l.RealIssueQty).ToArray();
            if (lines.Any())
            {
                var doc = new HMDocument()
                {
                    Description = WorkOrder.Shortcut,
                    Date = Worm.Factory.DbNow,
                    DocumentKind = HMDocumentKind.Temporary,
                    Name = IssueDiffDocDef,
                    StoreId = PwtStore.Id
                };
                // Saved before lines are added so the document exists, then saved again with its
                // lines.
                result.Append(doc.Save());
                foreach (var line in lines)
                {
                    var valid = new Result();
                    var article = line.Item.Article;
                    var hmLine = new HmDocumentLine
                    {
                        Shortcut = article.Shortcut,
                        Article = article,
                        Description = article.Name,
                        Quantity = Convert.ToDouble(line.RealIssueQty - line.ToIssueQty),
                        Um = article.Um
                    };
                    // Stock is read per article from the work-in-progress store; its lots feed
                    // both the total-quantity check below and the lot assignment.
                    var stocks = ArticleStock.LoadStocks(PwtStore, article, ReturnMode.Mm).Cast<ILotData>().ToArray();
                    if (!stocks.Any() || stocks.Sum(s => s.AvaliableQty) < hmLine.Quantity)
                    {
                        valid.AddError($"Brak wystarczającej ilości składnika " +
                                       $"{article.Shortcut} na magazynie produkcji w toku");
                    }
                    
                    // This tests the line's own check, so a line with no stock skips lot
                    // assignment.
                    if (valid.Succeed)
                    {
                        // The base SetLots returns an empty success when stock is short, but it is
                        // reached here only after the total check passed, so the lots cover the
                        // whole line quantity.
                        valid.Append(SetLots(stocks, Convert.ToDecimal(hmLine.Quantity), (lotShortcut, qty) =>
                        {
                            hmLine.Lots.Add(new HMDocumentLot()
                            {
                                State = Worm.Ui.Core.ObjectState.New,
                                Shortcut = article.Shortcut,
                                Quantity = Convert.ToDouble(qty),
                                Lot = lotShortcut
                            });
                        }));
                    }
                    // A line without stock is left off the document, and its error is passed on
                    // to the document result.
                    if (valid.Succeed)
                    {
                        doc.Lines.Add(hmLine);
                    }
                    result.Append(valid);
                }
                // An error on any one line blocks the final save and the store posting for the
                // whole document.
                if (result.Succeed)
                {
                    result.Append(doc.Save());
                    // Posting to stock runs only after the document has been saved again with its
                    // lines and lots.
                    result.Append(HMDocument.SaveStoreDocument(doc));
                }
            }
            return result;
        }
    }
}
