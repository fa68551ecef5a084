/*
 * An article's lot and quantity packed into a package.
 */
using Hydra.Enova;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("PackageItem")]
    public class PackageItem : ManufactureObject<PackageItem>
    {
        private Article _article;
        private LotGroup _lot;

        /// <summary>
        /// Set by Package.OnAfterSave after the package is saved.
        /// </summary>
        [DbField(FieldFlags.Indexed)]
        public int PackageId { get; set; }

        [DbField]
        public int ArticleId { get; set; }

        /// <summary>
        /// An empty shortcut means the item has no lot.
        /// </summary>
        [DbField(50)]
        public string LotShortcut { get; set; }

        [DbField]
        public double Quantity { get; set; }

        public Article Article
        {
            get => _article ?? (_article = DbObject<Article>.Get(ArticleId));
            set { ArticleId = value?.Id ?? ZeroId; _article = value; }
        }

        /// <summary>
        /// An empty shortcut gives null and caches nothing; otherwise the lot is looked up by
        /// shortcut and article, then cached until Clear.
        /// </summary>
        public LotGroup Lot => string.IsNullOrEmpty(LotShortcut) ? null : _lot ?? (_lot = LotGroup.Get(LotShortcut, Article));

        public override void Clear()
        {
            base.Clear();
            _article = null;
            _lot = null;
        }
    }
}
