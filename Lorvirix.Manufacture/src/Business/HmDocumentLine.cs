/*
 * Pozycja dokumentu magazynowego produkcji: an article's quantity with its price, value and lots;
 * ForeignId is the ERP document line once the document is sent.
 */
using Hydra.Enova;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("HMDocumentLine")]
    public class HmDocumentLine : ManufactureObject<HmDocumentLine>
    {
        /// <summary>
        /// Caches for Document, Article and Lots; Clear empties all three.
        /// </summary>
        private HMDocument _document;
        private Article _article;
        private DbSet<HMDocumentLot> _lots;

        [DbField(FieldFlags.Indexed)]
        public int DocumentId { get; set; }

        [DbField("ArticleID")]
        public int ArticleId { get; set; }

        /// <summary>
        /// Stays ZeroId while the line is not sent, so StoreDocumentLine then gives a new ERP line.
        /// </summary>
        [DbField(FieldFlags.Indexed)]
        public int ForeignId { get; set; }

        [DbField]
        public int WorkOrderIssueId { get; set; }

        [DbField]
        public HMDocumentKind DocumentKind { get; set; }

        [DbField(50)]
        public string Shortcut { get; set; }

        [DbField(255)]
        public string Description { get; set; }

        [DbField(50)]
        public string Lot { get; set; }

        [DbField]
        public double Quantity { get; set; }

        [DbField(20)]
        public string Um { get; set; }

        [DbField]
        public double Price { get; set; }

        [DbField]
        public double NetValue { get; set; }

        public HMDocument Document
        {
            get => _document ?? (_document = DbObject<HMDocument>.Get(DocumentId));
            set { DocumentId = value?.Id ?? ZeroId; _document = value; }
        }

        public Article Article
        {
            get => _article ?? (_article = DbObject<Article>.Get(ArticleId));
            set { ArticleId = value?.Id ?? ZeroId; _article = value; }
        }

        /// <summary>
        /// The lots of the line; saved with it.
        /// </summary>
        public DbSet<HMDocumentLot> Lots => _lots ?? (_lots = IsNew
            ? new DbSet<HMDocumentLot>()
            : DbObject<HMDocumentLot>.Where(l => l.DocumentLineId == Id).Load());

        /// <summary>
        /// The ERP line that the line was sent as; new while it is not sent.
        /// </summary>
        public StoreDocumentLine StoreDocumentLine => DbObject<StoreDocumentLine>.GetOrCreate(ForeignId);

        /// <summary>
        /// Dropping _lots makes the next read of Lots load them again from the database, or start
        /// an empty set for a new line.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _document = null;
            _article = null;
            _lots = null;
        }

        /// <summary>
        /// Runs after the line is written, so Id is known: each lot gets the line's Id and
        /// DocumentId before it is saved, and its result joins the line's result.
        /// </summary>
        protected override void OnAfterSave(Result result)
        {
            base.OnAfterSave(result);
            // Lots never read means none were changed, and returning here keeps the save from
            // loading them.
            if (_lots == null)
                return;
            foreach (var lot in _lots)
            {
                lot.DocumentLineId = Id;
                lot.DocumentId = DocumentId;
                result.Append(lot.Save());
            }
        }

        /// <summary>
        /// Deletes the lots by query rather than from the cache, so lots never loaded are removed
        /// as well.
        /// </summary>
        protected override void OnAfterDelete(Result result)
        {
            base.OnAfterDelete(result);
            result.Append(DbObject<HMDocumentLot>.Where(l => l.DocumentLineId == Id).Load().Delete());
        }
    }
}
