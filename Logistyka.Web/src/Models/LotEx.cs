/*
 * Wraps a stock lot for one BOM line, reading its figures from a LotGroup and keeping the
 * allocated quantity outside the object. An instance can work from Id and BomLineId alone, because
 * the lot and the BOM line are fetched when needed.
 */
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using System;
using Lorvirix.Manufacture.Business;

namespace Logistyka.Web.Models
{
    public class LotEx
    {
        internal const string KeyPrefix = "BomLine({0})";
        internal const string Key = "BomLine({0})Lot({1})";

        private LotGroup _lot;
        private readonly BOMLine _bomLine;

        public LotEx() { }

        public LotEx(LotGroup lot, BOMLine bomLine)
        {
            _lot = lot;
            _bomLine = bomLine;
            Id = _lot.Id;
            BomLineId = bomLine.Id;
        }
        internal LotGroup Lot
        {
            get
            {
                // When the object was built without a lot, the lot is loaded by Id on first use
                // and then kept.
                return _lot ?? (_lot = LotGroup.Get(Id));
            }
        }

        public int Id { get; set; }
        public int BomLineId { get; set; }

        public int ItemId
        {
            get { return BomLine.ItemId; }
        }

        internal BOMLine BomLine
        {
            get
            {
                // _bomLine is readonly, so when it is null the line is fetched again on every
                // read.
                return _bomLine ?? BOMLine.Get(BomLineId);
            }
        }

        public double Available
        {
            get
            {
                return Lot.Available;
            }
            set { Lot.Available = value; }
        }

        public double Quantity { get { return Lot.Quantity; } }

        public string Shortcut
        {
            get
            {
                return Lot.Shortcut;
            }
        }

        public DateTime Data
        {
            get
            {
                return Lot.Date;
            }
        }

        public Article Article { get { return (Article)(object)Lot.Article; } }

        /// <summary>
        /// For example, 8 available with 5 allocated gives 3.
        /// </summary>
        public double Difference { get { return (Available - (double)Allocate).Round(); } }

        public decimal Allocate
        {
            // Values are stored per user host address under keys such as BomLine(7)Lot(42), so new
            // LotEx objects for the same pair see the same allocation, and an unset value reads as
            // 0.
            get { return UserData.GetValue(Settings.UserHostAddress, string.Format(Key, BomLineId, Id), 0m); }
            set { UserData.SetValue(Settings.UserHostAddress, string.Format(Key, BomLineId, Id), value); }
        }
    }
}
