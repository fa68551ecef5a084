/*
 * Holds lot-level state for the issue screens: the lot, the quantity still free to take, and the
 * taken and scrap quantities that each subclass keeps in the session. The free quantity is the
 * lot's available stock minus what is already queued for issue from the PWT store. That queued
 * figure is computed once per instance and then cached.
 */
using System.Collections.Generic;
using System.Linq;
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.Models
{
    public abstract class LotDataBase : UserData, ILotData
    {
        private readonly Store _pwtStore;
        private double? _inQueueQty;
        /// <summary>
        /// KeyPrefix keeps one subclass's session entries apart from another's, even for the same
        /// lot Id.
        /// </summary>
        public abstract string KeyPrefix { get; }

        protected LotDataBase()
        {
            Lot = new LotGroup();
        }

        protected LotDataBase(LotGroup lot, Store pwtStore)
        {
            Lot = lot;
            _pwtStore = pwtStore;
        }

        public ILot Lot { get; set; }
        public override int Id => Lot.Id;
        public string Shortcut => Lot.Shortcut;
        public double AvaliableQty => Lot.Available - InQueueQty;
        public string Um => Lot.Article.Um;

        public double TakenQty
        {
            // The session key combines the prefix, the property name and the lot Id; for example,
            // prefix "Rw" and Id 7 give "RwTakenQty[7].Value".
            get => GetValue<double>(WorkOrderDataBase.SessionKey, $"{KeyPrefix + nameof(TakenQty)}[{Id}].Value");
            set => SetValue(WorkOrderDataBase.SessionKey, $"{KeyPrefix + nameof(TakenQty)}[{Id}].Value", value);
        }

        public double TakenScrapQty
        {
            get => GetValue<double>(WorkOrderDataBase.SessionKey, $"{KeyPrefix + nameof(TakenScrapQty)}[{Id}].Value");
            set => SetValue(WorkOrderDataBase.SessionKey, $"{KeyPrefix + nameof(TakenScrapQty)}[{Id}].Value", value);
        }

        private double InQueueQty
        {
            get
            {
                if (_inQueueQty != null) return _inQueueQty.Value;
                // The queued quantity for the article in the PWT store, or store id 0 when none
                // was given, is reduced by the lot's not-issued quantity. For example, 12 queued
                // and 2 not issued give 10, so Available 50 yields AvaliableQty 40. Lot must be a
                // LotGroup at runtime for this cast.
                _inQueueQty = WorkOrderIssue.InQueueQty(Lot.ArticleId, _pwtStore?.Id ?? 0, (LotGroup) Lot) - Lot.GetNotIssuedQty();
                return _inQueueQty.Value;
            }
        }

        internal static IEnumerable<LotGroup> LoadLots(Store store, int? articleId)
        {
            // Only stock rows in this store and for this article that have a lot group are kept.
            // Their shortcuts are deduplicated so that GetOrCreate resolves each lot group once
            // per distinct shortcut.
            var lots = Stock.Where(s => s.ArticleId == articleId && s.StoreId == store.Id && s.LotGroupId != null).Load().Where(s => s.LotGroup != null).Select(s => s.LotGroup.Shortcut)
                .Distinct()
                .Select(ls => ls.GetOrCreate(store, articleId));
            return lots;
        }
    }
}
