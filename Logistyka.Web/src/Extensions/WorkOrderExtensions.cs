/*
 * Work-order helpers: adding a BOM line and saving it at once, and finding a line's 1-based
 * position within its order.
 */
using System;
using System.Web;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.Extensions
{
    public static class WorkOrderExtensions
    {
        public static BOMLine AddLine(this WorkOrderBOM workOrderBom, Item item, decimal qty)
        {
            var line = workOrderBom.AddLine(item, qty, true, false);
            workOrderBom.Save();
            // Reloaded after saving the whole BOM so the returned line reflects stored state.
            line.Reload();
            return line;
        }
        public static int GetOrdinalNo(this WorkOrderLine workOrderLine) {
	        // Rows are numbered by id, so lines with ids 5, 9 and 12 give id 9 position 2.
	        return Convert.ToInt32(Factory.Provider.ExecuteScalar($"(SELECT ordinalNo FROM (SELECT ROW_NUMBER() over (order by sib.id) as ordinalNo, sib.id AS wolId FROM Manufacture.WorkOrderItem SIB WHERE SIB.WorkOrderId = {workOrderLine.WorkOrderId}) AS t WHERE t.wolId = {workOrderLine.Id})"));
        }
    }
    
}
