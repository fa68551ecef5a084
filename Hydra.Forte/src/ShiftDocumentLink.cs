using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Powiązanie dokumentu zmiany i innego dokumentu.
    /// </summary>
    [DbTable("HM.ZZ", "typ=114", TableFlags.Cached)]
    public sealed class ShiftDocumentLink : LinkBase<ShiftDocumentLink>
    {
        /// <summary>
        /// Pobiera łącze dla dokumentu o określonym identyfikatorze.
        /// </summary>
        /// <param name="documentId">Identyfikator dokumentu dla którego zwracane jest powiązanie.</param>
        public static new ShiftDocumentLink GetLink(int documentId)
        {
            return Get(sl => sl.FirstId == documentId || sl.SecondId == documentId);
        }
    }
}
