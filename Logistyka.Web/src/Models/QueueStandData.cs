/*
 * Stores an employee's queue of stand loads as UserData rows. The owner is
 * "EM{employeeId}LinesQueue", the key is "standId;workOrderLineId" and the value is the quantity.
 * Save writes one row through SetValue, Load reads the owner's rows back through the string
 * constructor, and Clear deletes all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Logistyka.Web.Extensions;
using Worm;

namespace Logistyka.Web.Models
{
    public class QueueStandData : UserData
    {
        private int? _wolLp;

        public WorkOrderLine WorkOrderLine { get; set; }

        public Stand Stand { get; set; }

        public Double Quantity { get; set; }

        public String SalesOrderShortcut
        {
            get
            {
                var so = WorkOrderLine.SalesOrderLine;
                return $"{so.MainDocument.Shortcut}({so.OrdinalNo})";
            }
        }

        public String WorkOrderShortcut => $"{WorkOrderLine.WorkOrder.Shortcut}({WolLp})";

        /// <summary>
        /// Caches the ordinal number; when GetOrdinalNo yields null, it returns 0 and computes
        /// again on the next access.
        /// </summary>
        public Int32 WolLp => _wolLp ?? (_wolLp = WorkOrderLine.GetOrdinalNo()) ?? default;

        #region Constructor

        public QueueStandData(String key, Object value)
        {
            var parts = key.Split(';');
            if (parts.Length == 2)
            {
                Stand = Stand.Get(Convert.ToInt32(parts[0]));
                WorkOrderLine = WorkOrderLine.Get(Convert.ToInt32(parts[1]));
            }

            Quantity = Convert.ToDouble(value);
        }

        #endregion

        /// <summary>
        /// For example, employee 7 gives the owner "EM7LinesQueue".
        /// </summary>
        private static String OwnerKey(Int32 employeeId) => $"EM{employeeId}LinesQueue";

        public static IEnumerable<QueueStandData> Load(Int32 employeeId)
        {
            var owner = OwnerKey(employeeId);
            return UserData.Where(ud => ud.Owner == owner).Load().Select(ud => new QueueStandData(ud.Key, ud.Value));
        }

        public static Result Save(Int32 employeeId, Stand stand, WorkOrderLine wol, Double quantity)
            => SetValue(OwnerKey(employeeId), $"{stand.Id};{wol.Id}", quantity);

        public static Result Clear(Int32 employeeId)
        {
            var owner = OwnerKey(employeeId);
            return UserData.Where(ud => ud.Owner == owner).Load().Delete();
        }
    }
}
