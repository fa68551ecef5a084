/*
 * Computes quantities, dimensions and order lookups for sales-order document lines. Packing
 * quantity comes from links between sales order lines and handling-move document lines. Unit
 * conversion uses rates from LotGroup.GetRate, with a fallback to a native line feature when the
 * article has no unit rates. Order lookup filters by serial number, store and a configured date
 * window in the database query, then filters by allowed document definitions in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Core;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Worm.Ui.Core;
using BusinessObject = Lorvirix.Manufacture.Business.BusinessObject;

namespace Logistyka.Web.Extensions
{
    public static class OrderExtensions
    {
        public static double GetToPackQty(this IDocumentLine line)
        {
            // Loads the links whose parent is this sales order line and whose child is a
            // handling-move document line; their child ids select the moved lines.
            var handlingMoves = Link.Where(lk => 
                                           lk.BusinessObjectChild == BusinessObject.HmDocumentLine &&
                                           lk.BusinessObjectParent == BusinessObject.SalesOrderLine &&
                                           lk.ParentId == line.Id).Load();

            var movedQty = HmDocumentLine.WhereIn(hl => hl.Id, 
                                                  handlingMoves.Select(lk => lk.ChildId))
                                                       .Load().Sum(ln => ln.Quantity);

            // The absolute line quantity is used, so a line of -10 with 4 already moved still
            // gives 6.
            return Math.Abs(line.Quantity) - movedQty;
        }
        public static double GetQty(this IEnovaDocumentLine line, string um = null)
        {
            // When no unit is given, the configured location operation unit is used.
            if (um == null) um = Settings.Instance.LocationOperationUm;

            if (!line.Article.UmRates.Any())
            {
                // Without unit rates, the value comes from a native feature of the line, which
                // must be a SalesOrderLine for the cast to work. A null value counts as 0 and the
                // result is converted to an integer.
                return Convert.ToInt32(((SalesOrderLine) line).NativeFeatures["Ilość SZT"].Value ?? 0);
            }

            // For a line in another unit the result is Quantity * baseValue / rateValue; for
            // example 8 with base 1 and rate 4 gives 2. A zero divisor gives 0, and so does a zero
            // baseValue even when the line is already in the requested unit.
            var (baseValue, rateValue) = LotGroup.GetRate(line, um);
            var sourceRate = line.Um != um ? baseValue : rateValue;
            var destRate = line.Um != um ? rateValue : baseValue;

            return destRate != 0
                ? line.Um == um ? line.Quantity : Convert.ToDouble((decimal) line.Quantity * sourceRate/destRate)
                : 0;
        }

        public static double GetLDim(this SalesOrderLine line, bool isInternal)
        {
            // Internal orders take the length from the article's feature, and other orders take it
            // from the line's feature; the value is unboxed as double and null gives 0.
            var v = isInternal ? line.Article.NativeFeatures["Długość"].Value : line.NativeFeatures["un_LDim"].Value;
            return v == null ? 0 : (double) v;
        }

        public static double GetHDim(this SalesOrderLine line, bool isInternal)
        {
            // Follows the same internal/external choice and null handling as GetLDim.
            var v = isInternal ? line.Article.NativeFeatures["Szerokość"].Value : line.NativeFeatures["un_HDim"].Value;
            return v == null ? 0 : (double) v;
        }

        public static double GetThickness(this SalesOrderLine line)
        {
            // Divides the article's net weight by 2.5 and returns 3.15 when that value rounds to
            // 3.152 at three decimals. Any other value is returned unrounded.
            var dimension = line.Article.WeightNetValue / 2.5;
            return Math.Round(dimension, 3) == 3.152 ? 3.15 : dimension;
        }

        public static IEnumerable<SalesOrder> GetOrders(this Hydra.Enova.Store store, int number, bool isInternal)
        {
            // The configured definition list is split on commas and trimmed, so "A, B" allows
            // shortcuts "A" and "B".
            var allowDefs = (isInternal ? Settings.Instance.InternalOrderDefs : Settings.Instance.ExternalOrderDefs)
                .Split(',').Select(ds => ds.Trim());

            var soQuery = SalesOrder.Where(so => so.Serial == number);

            // A new store has no stored id yet, so no store filter is applied and orders from
            // every store match.
            if (!store.IsNew)
                soQuery = soQuery.Where(so => so.StoreId == store.Id);

            // Current keeps orders dated from the first day of the database server's current year.
            // YearBefore keeps orders strictly newer than one year before the database time, and
            // any other setting adds no date filter.
            switch (Settings.Instance.SalesOrderFilterType)
            {
                case DateFilterType.Current:
                    DateTime first = Worm.Factory.DbNow.FirstDayOfYear();
                    soQuery = soQuery.Where(so => so.Date >= first);
                    break;
                case DateFilterType.YearBefore:
                    DateTime yearBefore = Worm.Factory.DbNow.AddYears(-1);
                    soQuery = soQuery.Where(so => so.Date > yearBefore);
                    break;
            }

            // The definition-shortcut filter runs in memory after Load, on the orders the query
            // has already fetched.
            return soQuery.Load().Where(so => allowDefs.Contains(so.DocumentDef.Shortcut));
        }
    }
}
