/*
 * Exposes one stock lot's id, shortcut, available quantity, unit and lot read-only, while the
 * taken quantity is kept in session user data keyed by return mode and lot id.
 */
using Hydra.Core;
using Worm;

namespace Logistyka.Web.Models
{
    public class ArticleLotData : UserData, ILotData
    {
        private readonly StockLot _stockLot;
        private readonly ReturnMode _mode;
        internal const string Prefix = "ReturnPwt.Article.";
       
        public ArticleLotData(StockLot stockLot, ReturnMode mode)
        {
            _stockLot = stockLot;
            _mode = mode;
        }

        /// <summary>
        /// Leaves _stockLot null, so the lot-backed members work only after the two-argument
        /// constructor.
        /// </summary>
        public ArticleLotData()
        {

        }
       
        public override int Id
        {
            get { return _stockLot.Id; }
        }

        public string Shortcut
        {
            get { return _stockLot.LotShortcut; }
        }

        public double AvaliableQty
        {
            get { return _stockLot.AvalQty; }
        }

        public string Um
        {
            get { return _stockLot.Um; }
        }

        public ILot Lot
        {
            get { return _stockLot.Lot; }
            set { }
        }

        public double TakenQty
        {
            get
            {
              // Key for lot 5 and mode M: "ReturnPwt.Article.MTakenQty[5].Value"; the value reads
              // 0 until it is set.
              return GetValue(WorkOrderDataBase.SessionKey,
                              string.Format("{0}{1}TakenQty[{2}].Value", Prefix, _mode.ToString(), Id), 0.0);
            }
            set
            {
                SetValue(WorkOrderDataBase.SessionKey, string.Format("{0}{1}TakenQty[{2}].Value", Prefix, _mode, Id), value);
            }
        }
    }
}
