using Worm;

namespace Hydra.Enova
{
    public class Code<T> : EnovaObject<T> where T : Code<T>, new()
    {
        /// <summary>
        /// Id obiektu, który ma ten kod.
        /// </summary>
        [DbField("Zapis")]
        public int ParentId { get; set; }
        /// <summary>
        /// Kod.
        /// </summary>
        [DbField("Kod")]
        public string Shortcut { get; set; }
        [DbField("ZapisType")]
        public string ParentType { get; set; }
    }

    /// <summary>
    /// Kod kreskowy.
    /// </summary>
    [DbTable("KodyKreskowe", condition: "Obcy=0")]
    public sealed class Barcode : Code<Barcode>
    {
        /// <summary>
        /// Zwraca kod kreskowy dla danego ojca
        /// </summary>
        /// <param name="parentType">Typ ojca</param>
        /// <param name="parentId">Id ojca</param>
        /// <returns>Kod kreskowy</returns>
        public static string Get(string parentType, int parentId)
        {
            var code = Get(bc => bc.ParentType == parentType && bc.ParentId == parentId);

            return code != null ? code.Shortcut : "";
        }
    }

    /// <summary>
    /// Kod zewnętrzny.
    /// </summary>
    [DbTable("KodyKreskowe", condition: "Obcy=1")]
    public sealed class ForeignCode : Code<ForeignCode>
    {
    }
}
