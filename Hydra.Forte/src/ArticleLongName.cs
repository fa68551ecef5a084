using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Długa nazwa towaru.
    /// </summary>
    [DbTable("HM.TX", "typ=16", TableFlags.Cached)]
    internal class ArticleLongName : DbObject<ArticleLongName>
    {
        /// <summary>
        /// Pobiera lub ustawia właściwą treść nazwy.
        /// </summary>
        [DbField("opis", int.MaxValue)]
        public string Description { get; set; }

        /// <summary>
        /// Pobiera nazwę towaru.
        /// </summary>
        /// <param name="id">Identyfikator informacji o nazwie towaru.</param>
        public static new string GetName(int id)
        {
            return Get(id).Description.TrimEnd('\0');
        }
    }
}
