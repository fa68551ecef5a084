using System.Linq;
using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Symbol towaru dla kontrahenta czyli Indeks katalogowy.
    /// </summary>
    [DbTable("HM.UZ", "typ=32", TableFlags.Cached)]
    public sealed class ArticleContractorCode : DbObject<ArticleContractorCode>
    {
        private Article _article;
        private Contractor _contractor;

        /// <summary>
        /// Identyfikator kontrahenta, którego indeks jest przechowywany.
        /// </summary>
        [DbField("idkh")]
        public int ContractorId { get; set; }

        /// <summary>
        /// Identyfikator towaru, którego indeks jest przechowywany.
        /// </summary>
        [DbField("iduz")]
        public int ArticleId { get; set; }

        /// <summary>
        /// Symbol towaru jako indeks katalogowy kontrahenta.
        /// </summary>
        [DbField("kodobcy")]
        public string Code { get; set; }

        /// <summary>
        /// Inicjalizuje obiekt domyślnie.
        /// </summary>
        public ArticleContractorCode() { }

        /// <summary>
        /// Inicjalizuje obiekt na podstawie towaru.
        /// </summary>
        /// <param name="article">Towar, dla którego będzie ustawiony indeks katalogowy.</param>
        public ArticleContractorCode(Article article)
        {
            _article = article;
        }

        /// <summary>
        /// Pobiera indeks katalogowy dla określonego towaru i kontrahenta.
        /// </summary>
        /// <param name="contractor">Skrót kontrahenta.</param>
        /// <returns>Relacja dla towaru i określonego kontrahenta.</returns>
        public ArticleContractorCode this[string contractor] =>
            _article.ForeignCodes.FirstOrDefault(fc => fc.Contractor.Shortcut == contractor);

        /// <summary>
        /// Pobiera indeks katalogowy dla określonego towaru i kontrahenta.
        /// </summary>
        /// <param name="contractorId">Identyfikator kontrahenta.</param>
        /// <returns>Relacja dla towaru i określonego kontrahenta.</returns>
        public ArticleContractorCode this[int contractorId] =>
            _article.ForeignCodes.FirstOrDefault(fc => fc.ContractorId == contractorId);

        /// <summary>
        /// Pobiera lub ustawia relację towaru.
        /// </summary>
        public Article Article
        {
            get { return _article ?? (_article = Article.Get(ArticleId)); }
            set
            {
                _article = value;
                ArticleId = _article?.Id ?? ZeroId;
            }
        }

        /// <summary>
        /// Pobiera lub ustawia relację kontrahenta.
        /// </summary>
        public Contractor Contractor
        {
            get { return _contractor ?? (_contractor = Contractor.Get(ContractorId)); }
            set
            {
                _contractor = value;
                ContractorId = _contractor?.Id ?? ZeroId;
            }
        }

        /// <summary>
        /// Pobiera zestaw symboli towarów u kontrahentów.
        /// </summary>
        /// <param name="article">Towar dla którego pobiera symbol u kontrahentów.</param>
        public static DbSet<ArticleContractorCode> Load(Article article)
        {
            return Where(acc => acc.ArticleId == article.Id).Load();
        }
    }
}
