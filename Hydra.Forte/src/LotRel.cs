using System;
using System.Linq.Expressions;
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Obsługuje tabele powiązań dokumentów magazynowych z partiami.
    /// </summary>
    [DbTable("HM.PW")]
    public sealed class LotRel : DbObject<LotRel>
    {
        private Lot _lot;
        private Article _article;
        private StoreDocument _storeDocument;
        private StoreDocumentLine _storeDocumentLine;

        #region FieldWrappers
        /// <summary>
        /// Id partii.
        /// (IDDW)
        /// </summary>
        [DbField("iddw")]
        public int LotId { get; set; }

        /// <summary>
        /// Id dokumentu magazynowego (FK do tabeli HM.DK, pole ID).
        /// (IDDKMG)
        /// </summary>
        [DbField("iddkmg")]
        public int DocumentId { get; set; }

        /// <summary>
        /// Id pozycji dokumentu magazynowego (FK do tabeli HM.MG, pole ID).
        /// (IDMG)
        /// </summary>
        [DbField("idmg")]
        public int DocumentLineId { get; set; }

        /// <summary>
        /// Id definicji towaru.
        /// (IDTW)
        /// </summary>
        [DbField("idtw")]
        public int ArticleId { get; set; }

        /// <summary>
        /// Ilość w mianie podstawowym.
        /// (ILOSC)
        /// </summary>
        [DbField("ilosc")]
        public double Quantity { get; set; }

        /// <summary>
        /// Data przypisania partii do dokumentu magazynowego.
        /// (DATA)
        /// </summary>
        [DbField("data")]
        public DateTime IssueDate { get; set; }

        #endregion

        /// <summary>
        /// Partia.
        /// </summary>
        public Lot Lot
        {
            get { return _lot ?? (_lot = DbObject<Lot>.Get(LotId)); }
            set
            {
                _lot = value;
            }
        }

        /// <summary>
        /// Towar.
        /// </summary>
        public Article Article
        {
            get { return _article ?? (_article = DbObject<Article>.Get(ArticleId)); }
        }

        /// <summary>
        /// Dokument magazynowe.
        /// </summary>
        public StoreDocument StoreDocument
        {
            get { return _storeDocument ?? (_storeDocument = DbObject<StoreDocument>.Get(DocumentId)); }
        }

        /// <summary>
        /// Pozycja w dokumencie Magazynowym.
        /// </summary>
        public StoreDocumentLine StoreDocumentLine
        {
            get { return _storeDocumentLine ?? (_storeDocumentLine = DbObject<StoreDocumentLine>.Get(DocumentLineId)); }
        }

        /// <summary>
        /// Metoda pobiera powiązania partii z dokumentem.
        /// </summary>
        /// <param name="documentLine">Pozycja dokumentu.</param>
        /// <returns>Set z obiektami powiązań.</returns>
        public static DbSet<LotRel> Load(StoreDocumentLine documentLine)
        {
            return Where((lr) => lr.DocumentLineId == documentLine.Id).Load();
        }

        /// <summary>
        /// Metoda pobiera powiązania partii z dokumentem.
        /// </summary>
        /// <param name="lot">Partia powiązań.</param>
        /// <returns>Set z obiektami powiązań.</returns>
        public static DbSet<LotRel> Load(Lot lot)
        {
            return Where((lr) => lr.LotId == lot.Id).Load();
        }
    }
}
