/*
 * Records one paint mix poured during a campaign: the amounts of paint, activator, thinner and
 * water, and the paint lot they came from. The ordinal number and campaign link are passed to the
 * base type. TotalQty adds up the four amounts. GetNotIssuedQty sums paint over every fill of one
 * lot that has no issue yet.
 */
using System.Linq;
using Hydra.Enova;
using Worm;

namespace Lorvirix.Priroren
{
    public class PaintFill : PaintItemBase<PaintFill>
    {
        public PaintFill() { }

        #region Constructors
        public PaintFill(PaintCampaign campaign, int ordinalNo, LotGroup paintLot, double paintQty, double activQty, double thinnerQty, double waterQty) : base(campaign, ordinalNo)
        {
            // Setting PaintLot also sets PaintLotId, which is the stored field.
            PaintLot = paintLot;
            PaintQty = paintQty;
            ActivQty = activQty;
            ThinnerQty = thinnerQty;
            WaterQty = waterQty;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The lot Id is stored, so values set through PaintLot are
        /// written by this field.
        /// </summary>
        [DbField]
        public int PaintLotId { get; set; }
        [DbField]
        public double PaintQty { get; set; }
        [DbField]
        public double ActivQty { get; set; }
        [DbField]
        public double ThinnerQty { get; set; }
        [DbField]
        public double WaterQty { get; set; }

        LotGroup _paintLot;
        public LotGroup PaintLot
        {
            // Loads the lot by PaintLotId on first read and caches it; assigning null stores
            // ZeroId.
            get { return _paintLot ??= Get<LotGroup>(PaintLotId); }
            set
            {
                _paintLot = value;
                PaintLotId = _paintLot == null ? ZeroId : _paintLot.Id;
            }
        }
        /// <summary>
        /// The campaign's GetPaintScarpQty sums PaintQty over fills whose ShiftScrap equals the
        /// shift asked for.
        /// </summary>
        [DbField(FieldFlags.Nullable | FieldFlags.ExcludeInsertUpdate)]
        public int? ShiftScrap { get; set; }

        /// <summary>
        /// Example: 10 paint, 2 activator, 1 thinner and 0.5 water give 13.5.
        /// </summary>
        public double TotalQty => PaintQty + ActivQty + ThinnerQty + WaterQty;
        #endregion

        #region Methods
        public override string ToString()
        {
            // Reads PaintLot.Shortcut, which loads the lot if it is not cached yet.
            return string.Format("Nr {0} [{1}] {2}",
                OrdinalNo,
                 PaintLot.Shortcut,
                  TotalQty);
        }

        public static double GetNotIssuedQty(LotGroup paintLot)
        {
            // Filters only by lot and a null Issue, so fills from any campaign count; only
            // PaintQty is summed.
            return Where<PaintFill>(pf => pf.PaintLotId == paintLot.Id && pf.Issue == null).Load().Sum(pf => pf.PaintQty);
        }
        #endregion
    }
}
