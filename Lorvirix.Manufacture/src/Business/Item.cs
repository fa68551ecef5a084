/*
 * Indeks produkcyjny: the manufacturing side of an ERP article (material, semiproduct or product).
 */
using Hydra.Enova;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("Item")]
    public class Item : ManufactureObject<Item>, Worm.Features.IFeaturable
    {
        /// <summary>
        /// Caches for Article and Lot; Clear empties both.
        /// </summary>
        private Article _article;
        private LotGroup _lot;

        /// <summary>
        /// Kept in the HMItemId column; nullable, yet OnBeforeSave refuses an item without an
        /// article.
        /// </summary>
        [DbField("HMItemId", FieldFlags.Indexed | FieldFlags.Nullable)]
        public int? ArticleId { get; set; }

        [DbField(50)]
        public string Shortcut { get; set; }

        [DbField(255)]
        public string Name { get; set; }

        [DbField(20)]
        public string Um { get; set; }

        [DbField]
        public ItemType Type { get; set; }

        /// <summary>
        /// The lot (delivery group) that the item is taken from by default.
        /// </summary>
        [DbField(50)]
        public string LotShortcut { get; set; }

        /// <summary>
        /// Setting the article takes its shortcut, name and unit.
        /// </summary>
        public Article Article
        {
            get => _article ?? (_article = DbObject<Article>.Get(ArticleId));
            set
            {
                // A null article clears the id but keeps the shortcut, name and unit copied
                // before.
                ArticleId = value?.Id;
                _article = value;
                if (value == null)
                    return;
                Shortcut = value.Shortcut;
                Name = value.Name;
                Um = value.Um;
            }
        }

        /// <summary>
        /// An empty LotShortcut gives null without caching; a found group stays cached until Clear,
        /// so changing LotShortcut to another value does not change Lot before then.
        /// </summary>
        public LotGroup Lot => string.IsNullOrEmpty(LotShortcut) ? null : _lot ?? (_lot = LotGroup.Get(LotShortcut, Article));

        public Item CloneAsNew()
        {
            return (Item)CloneAsNew(false);
        }

        public override void Clear()
        {
            base.Clear();
            // Both caches go, so Article and Lot are read again from the current ids.
            _article = null;
            _lot = null;
        }

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            // GetValueOrDefault reads a null ArticleId as 0, so a missing article is caught along
            // with ZeroId when ZeroId is 0.
            if (ArticleId.GetValueOrDefault() == ZeroId)
                result.AddError(nameof(Article), "Indeks musi mieć towar Enova.");
        }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
