/*
 * The part of a work order issue taken from one lot (delivery group) of the ERP.
 */
using Hydra.Enova;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("LotIssue")]
    public class LotIssue : ManufactureObject<LotIssue>
    {
        /// <summary>
        /// Caches for the linked objects; Clear empties all five.
        /// </summary>
        private Item _item;
        private Article _article;
        private Store _store;
        private LotGroup _lotGroup;
        private StoreDocumentLine _lotDocumentLine;

        [DbField(FieldFlags.Indexed)]
        public int WorkOrderIssueId { get; set; }

        [DbField]
        public int ItemId { get; set; }

        /// <summary>
        /// Stored beside ItemId and filled from the item or the lot group only while it is still
        /// ZeroId.
        /// </summary>
        [DbField]
        public int ArticleId { get; set; }

        [DbField]
        public int StoreId { get; set; }

        /// <summary>
        /// Holds the lot's shortcut, not an id; with Article it finds the LotGroup.
        /// </summary>
        [DbField(50)]
        public string LotGroupShortcut { get; set; }

        /// <summary>
        /// The ERP delivery line of the lot, when the lot was chosen by its delivery.
        /// </summary>
        [DbField]
        public int LotDocumentLineId { get; set; }

        [DbField(18, 4)]
        public decimal Quantity { get; set; }

        public Item Item
        {
            get => _item ?? (_item = DbObject<Item>.Get(ItemId));
            set
            {
                // An article already set wins; only a ZeroId article is taken from the item, and
                // an item without one gives ZeroId.
                ItemId = value?.Id ?? ZeroId;
                _item = value;
                if (value != null && ArticleId == ZeroId)
                    ArticleId = value.ArticleId ?? ZeroId;
            }
        }

        public Article Article
        {
            // Falls back to the item's article when ArticleId is ZeroId but does not write it back
            // to ArticleId.
            get => _article ?? (_article = DbObject<Article>.Get(ArticleId != ZeroId ? ArticleId : Item?.ArticleId ?? ZeroId));
            set { ArticleId = value?.Id ?? ZeroId; _article = value; }
        }

        public Store Store
        {
            get => _store ?? (_store = DbObject<Store>.Get(StoreId));
            set { StoreId = value?.Id ?? ZeroId; _store = value; }
        }

        public LotGroup LotGroup
        {
            // The group is looked up by shortcut within Article; an empty shortcut gives null,
            // which is not cached, so each read looks again.
            get => _lotGroup ?? (_lotGroup = string.IsNullOrEmpty(LotGroupShortcut) ? null : LotGroup.Get(LotGroupShortcut, Article));
            set
            {
                // A null group clears the shortcut; ArticleId comes from the group only when none
                // is set.
                _lotGroup = value;
                LotGroupShortcut = value?.Shortcut;
                if (value != null && ArticleId == ZeroId)
                    ArticleId = value.ArticleId;
            }
        }

        public StoreDocumentLine LotDocumentLine
        {
            get => _lotDocumentLine ?? (_lotDocumentLine = DbObject<StoreDocumentLine>.Get(LotDocumentLineId));
            set
            {
                // Choosing a delivery line also sets its lot group through the LotGroup setter,
                // which may fill ArticleId; a line with no group leaves the current group as it
                // was.
                LotDocumentLineId = value?.Id ?? ZeroId;
                _lotDocumentLine = value;
                if (value?.LotGroup != null)
                    LotGroup = value.LotGroup;
            }
        }

        public override void Clear()
        {
            base.Clear();
            _item = null;
            _article = null;
            _store = null;
            _lotGroup = null;
            _lotDocumentLine = null;
        }
    }
}
