/*
 * Holds one BOM line's closing figures. The constructor fixes the planned, issued and scrap
 * quantities, the unit and the state. Real issue and scrap quantities are read from and written to
 * session user data under keys built from the line id. Stocks are loaded from
 * WorkOrderDataBase.PwtStore on first access and cached for the object's lifetime.
 */
using System.Collections.Generic;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;

namespace Logistyka.Web.Models
{
    public class CloseLineData : UserData
    {
        const string KeyPrefix = "Close_";
        
        /// <summary>
        /// Null until Stocks is first read and never reset, so later stock changes are not picked
        /// up.
        /// </summary>
        private List<BomLineLot> _stocks;

        public CloseLineData(BOMLine bomLine, decimal toIssueQty, decimal issueQty, decimal scrapQty,
            string um, string state = null)
        {
            BomLine = bomLine;
            Item = bomLine.Item;
            ToIssueQty = toIssueQty;
            IssueQty = issueQty;
            ScrapQty = scrapQty;
            Um = um;
            State = state;
        }

        public override int ObjectId
        {
            get { return BomLine.Id; }
        }

        public BOMLine BomLine { get; }

        public Item Item { get; }

        public decimal ToIssueQty { get; }

        public decimal IssueQty { get; set; }

        public decimal ScrapQty { get; }

        public string Um { get; }

        public string State { get; internal set; }

        public List<BomLineLot> Stocks
        {
            get
            {
                if (_stocks != null)
                    return _stocks;
                _stocks = BomLineIssue.LoadStocks(BomLine, WorkOrderDataBase.PwtStore);
                return _stocks;
            }
        }

        public decimal RealIssueQty
        {
            get
            {
                var val = GetValue<decimal?>(WorkOrderDataBase.SessionKey, $"{KeyPrefix}RealIssueQty" + $"[{ObjectId}].Value", null);
                if (val == null)
                    return BomLine.IssueQty;
                return val.Value;
            }
            set
            {
                SetValue(WorkOrderDataBase.SessionKey, $"{KeyPrefix}RealIssueQty" + $"[{ObjectId}].Value", value);
            }
        }

        public decimal RealScrapIssueQty
        {
            get
            {
                // Defaults to 0 when unset, unlike RealIssueQty.
                var val = GetValue<decimal>(WorkOrderDataBase.SessionKey, $"{KeyPrefix}RealScrapIssueQty" + $"[{ObjectId}].Value", 0m);
                return val;
            }
            set
            {
                SetValue(WorkOrderDataBase.SessionKey, $"{KeyPrefix}RealScrapIssueQty" + $"[{ObjectId}].Value", value);
            }
        }
    }
}
