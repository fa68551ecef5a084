using Hydra.Core;
using Hydra.Enova;

namespace Logistyka.Web.Models
{
    /// <summary>
    /// Lot of a BOM line's component in a store; the taken quantity is kept in the session data
    /// per BOM line and lot, under the prefix that WorkOrderInput.Save clears.
    /// </summary>
    public class BomLineLot : UserData, ILotData
    {
        private readonly StockLot _stockLot;
        private readonly int _bomLineId;

        public BomLineLot(StockLot stockLot, int bomLineId)
        {
            _stockLot = stockLot;
            _bomLineId = bomLineId;
        }

        public BomLineLot()
        {
        }

        public override int Id
        {
            get { return _stockLot?.Id ?? ZeroId; }
        }

        public string Shortcut
        {
            get { return _stockLot?.LotShortcut; }
        }

        public double AvaliableQty
        {
            get { return _stockLot.AvalQty; }
        }

        public string Um
        {
            get { return _stockLot.Um; }
        }

        public LotGroup Lot
        {
            get { return _stockLot.Lot; }
            // Setter ignores the value; the lot always comes from the stock lot.
            set { }
        }

        ILot ILotData.Lot
        {
            get { return Lot; }
            set { }
        }

        public double TakenQty
        {
            get { return GetValue(WorkOrderDataBase.SessionKey, Key, 0.0); }
            set { SetValue(WorkOrderDataBase.SessionKey, Key, value); }
        }

        private new string Key
        {
            get { return string.Format("WorkOrderIssue.BomLine.[{0}].TakenQty[{1}].Value", _bomLineId, Id); }
        }
    }
}
