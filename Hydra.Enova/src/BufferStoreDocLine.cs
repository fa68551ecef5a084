/*
 * Reads store quantities of articles from trade document lines whose header has Stan 0 and one of
 * the three listed categories.
 */
using System;
using Worm;

namespace Hydra.Enova
{
    /// <summary>
    /// The inner select aliases its columns to the DbField property names, and the header supplies
    /// StoreId, Direction and DocumentType.
    /// </summary>
    [DbCustomQuery(QueryType.Select, "SELECT {0} * FROM (SELECT PD.ID, PD.IloscMagazynuSymbol Um, PD.IloscMagazynuValue Quantity, PD.Towar ArticleId, DH.KierunekMagazynu Direction, DH.Magazyn StoreId, DH.Kategoria DocumentType FROM PozycjeDokHan PD JOIN DokHandlowe DH ON DH.ID = PD.Dokument AND DH.Stan = 0 AND DH.Kategoria IN(102, 104, 109)) AS PozycjeDokHan {1}", null)]

    [DbTable("PozycjeDokHan", Flags = TableFlags.AllowKey)]
    internal sealed class BufferStoreDocLine : DbObject<BufferStoreDocLine>
    {
        [DbField]
        public int ArticleId { get; set; }

        [DbField]
        public int StoreId { get; set; }
        
        [DbField]
        public DocumentType DocumentType { get; set; }

        [DbField]
        public LotDirection Direction { get; set; }

        [DbField]
        public double Quantity { get; set; }

        [DbField]
        public string Um { get; set; }
    }
}
