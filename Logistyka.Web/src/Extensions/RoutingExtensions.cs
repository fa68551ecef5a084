/*
 * Computes work quantities for routing lines from the labor records booked against them.
 * GetToDoQty subtracts the booked labor from a target taken either from the work order's plan or
 * from the nearest earlier counted line. Labor totals are reloaded on each call.
 */
using System.Linq;
using Lorvirix.Manufacture.Business;
using Worm.Core;

namespace Logistyka.Web.Extensions
{
    public static class RoutingExtensions
    {
        /// <summary>
        /// Planned quantity 100 with 40 already booked gives 60.
        /// </summary>
        public static decimal GetToDoQty([NotNull] this RoutingLine routingLine)
        {
            var process = routingLine.Process;
            var lineQty = GetLaborQty(routingLine);

            // Taken together, the condition holds for the first line or whenever PrevRpQtyExceed
            // is No, whatever WoQtyExceed is.
            if (IsFirstLine(routingLine)
                || (process.WoQtyExceed == ChoiceOption.No && process.PrevRpQtyExceed == ChoiceOption.No)
                || (process.WoQtyExceed != ChoiceOption.No && process.PrevRpQtyExceed == ChoiceOption.No))
            {
                return routingLine.WorkOrderLine.PlanQty - lineQty;
            }

            // When no earlier counted line exists, the target is 0, so the result is the booked
            // quantity negated.
            return (routingLine.GetPrevProcessQty() ?? 0) - lineQty;
        }

        private static bool IsFirstLine([NotNull] RoutingLine routingLine)
        {
            var lines = routingLine.WorkOrderLine.RoutingLines;
            // The first line is the one with the lowest LineNr among the work order line's routing
            // lines; an empty list is never first.
            return lines.Any() && lines.Min(rl => rl.LineNr) == routingLine.LineNr;
        }

        internal static decimal? GetPrevProcessQty([NotNull] this RoutingLine routingLine)
        {
            // Picks the nearest earlier line in the base BOM's routing whose process is counted;
            // lines set to DontCount are skipped.
            var prev = routingLine.BaseBom.RoutingLines
                                  .Where(rl => rl.LineNr < routingLine.LineNr && rl.Process.QuanityMethod != QuanityMethod.DontCount)
                                  .OrderByDescending(rl => rl.LineNr).FirstOrDefault();
            return prev != null ? (decimal?)prev.GetLaborQty() : null;
        }


        public static decimal GetLaborQty([CanBeNull] this RoutingLine routingLine)
        {
            if (routingLine == null)
                return 0.00m;

            // Reloads the labors before summing, so the total includes labor booked since the
            // collection was last loaded.
            routingLine.Labors.Reload();
            return routingLine.Labors.Sum(lb => lb.LaborQty);
        }
    }
}
