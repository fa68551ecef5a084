/*
 * Provides the input for assigning a lot number to a work order. It lazily loads the work order by
 * WorkOrderId and, from that order's line, the packages that can still take pieces. Each lazy
 * value is cached, so WorkOrderId must be set before the first access, and later changes to it are
 * not picked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.Models
{
    public class LotNumberData
    {
        private WorkOrder _workOrder;
        private List<Package> _packages;
        private int? _maxPcsPerPalletQty;

        public int WorkOrderId { get; set; }
        public double Quantity { get; set; }
        public String LotShortcut { get; set; }
        public String ReturnUrl { get; set; }

        public WorkOrder WorkOrder
        {
            get { return _workOrder ?? (_workOrder = DbObject<WorkOrder>.Get(WorkOrderId)); }
        }

        public List<Package> Packages
        {
            get
            {
                // A package qualifies while its issued count is below pallet capacity and it is
                // not marked done; at most the first two qualifying packages are kept.
                return _packages ?? (_packages =
                    WorkOrder.WorkOrderLine.Packages.Where(p => p.Features[WorkOrderDataBase.IssueQtyFDef].GetValue<int>() < MaxPcsPerPalletQty && !p.Features[WorkOrderDataBase.DoneFDef].GetValue<bool>()).Take(2).ToList());
            }
        }

        private int MaxPcsPerPalletQty
        {
            get
            {
                if (_maxPcsPerPalletQty.HasValue) return _maxPcsPerPalletQty.Value;
                var item = WorkOrder.WorkOrderLine.Item;
                // Pallet capacity is pieces per box times boxes per pallet, for example 24 × 40 =
                // 960. If either feature is 0, capacity is 0, and only a package with a negative
                // issued count could pass the filter in Packages.
                _maxPcsPerPalletQty = item.Features[WorkOrderDataBase.PcsPerBoxFDef].GetValue<int>() * item.Features[WorkOrderDataBase.BoxPerPalletFDef].GetValue<int>();
                return _maxPcsPerPalletQty.Value;
            }
        }
    }
}
