/*
 * Issues stock for a routing line: inputs are consumed and the BOM output is received, both
 * through WorkOrder.CreateIssue. Each line's quantity is scaled from the operation's produced and
 * scrap quantities by that line's share of the BOM batch. On success, the issue result is replaced
 * by an info-only Result naming the new document and each line's quantity. On failure, the
 * original result is returned unchanged.
 */
namespace Logistyka.Web.Models.TimeSheet
{
    using System;
    using System.Linq;
    using Lorvirix.Manufacture.Business;
    using Worm;

    public static class IssueHelper
    {
        private const string DocumnetNumberMessagePrefix = "Wystawiono dokument o numerze";

        internal static Result CreateInputIssue(RoutingLine routingLine, decimal quantity, decimal scrap)
        {
            var inputs = routingLine.Children.Where(c => c.Input).ToArray();
            inputs.ForEach(input =>
            {
                // This is the per-unit share of the batch: an input of 20 in a batch of 10 gives
                // 2, so quantity 5 and scrap 1 become 10 and 2. Decimal division means a zero
                // BatchSize throws DivideByZeroException.
                var multi = input.Quantity / routingLine.BaseBom.BatchSize;
                var (qty, scrapQty) = CalculateQty(quantity, scrap, multi);
                input.ToIssueQty = qty;
                input.ToIssueScrapQty = scrapQty;
            });
            var result = WorkOrder.CreateIssue(inputs, true, false);
            return result.Succeed
                ? AddInfo(inputs, quantity, scrap, GetDocInfo(result, "rozchodu"))
                : result;
        }

        internal static Result CreateOuptuIssue(RoutingLine routingLine, decimal quantity, decimal scrap)
        {
            var output = routingLine.BaseBom.OutputLine;
            var (qty, scrapQty) = CalculateQty(quantity, scrap, output.Quantity / routingLine.BaseBom.BatchSize);
            output.ToIssueQty = qty;
            output.ToIssueScrapQty = scrapQty;
            var lines = new[] {output};
            var result = WorkOrder.CreateIssue(lines, false, true);
            return result.Succeed
                ? AddInfo(lines, quantity, scrap, GetDocInfo(result, "przychodu"))
                : result;
        }

        /// <summary>
        /// Takes the first message containing the number prefix and strips that prefix, leaving the
        /// number after the document type word.
        /// </summary>
        private static string GetDocInfo(Result issueResult, string docTypeName) =>
            $"{docTypeName} {issueResult.Messages.FirstOrDefault(m => m.Text.Contains(DocumnetNumberMessagePrefix))?.Text.Replace(DocumnetNumberMessagePrefix, "")}";

        private static Result AddInfo(BOMLine[] bomLines, decimal quantity, decimal scrap, string docNumber)
        {
            var result = new Result();
            result.AddInfo($"Wystawiono dokument {docNumber}");
            bomLines.ForEach(bl =>
            {
                var (qty, scrapQty) =
                    CalculateQty(quantity, scrap, bl.Quantity / bl.BaseBom.BatchSize);
                // Input lines report quantity plus scrap, while output lines report quantity only,
                // rounded to 4 decimals.
                result.AddInfo(
                    $"Poz. {bl.Shortcut}, {Math.Round(qty + (bl.Input ? scrapQty : 0), 4)} {bl.Um}");
            });
            return result;
        }

        private static (decimal qty, decimal scrapQty) CalculateQty(decimal quantity, decimal scrap, decimal batchSize)
        {
            var qty = quantity * batchSize;
            var scrapQty = scrap * batchSize;
            return (qty, scrapQty);
        }
    }
}
