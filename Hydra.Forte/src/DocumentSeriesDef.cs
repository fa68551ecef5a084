/*
 * Maps a series row that belongs to a document definition through its idTypDok column, with a
 * division flag, template, numeration and active flag. The owning definition is resolved on
 * demand.
 */
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Class representing a document series.
    /// </summary>
    [DbTable("HM.SD", TableFlags.TempStorageFake | TableFlags.LocalStorage)]
    public class DocumentSeriesDef : HmObject<DocumentSeriesDef>, IDocumentSeriesDef
    {
        [DbField("idTypDok")]
        public int DocumentDefId { get; set; }

        [DbField("dzial")]
        public bool Division { get; set; }

        [DbField("szablon")]
        public string Template { get; set; }

        [DbField("numeracja")]
        public DocumentNumeration Numeration { get; set; }

        [DbField("aktywny")]
        public bool IsActive { get; set; }

        DocumentDef _documentDef;
        [DbForeignKey("idTypDok")]
        public DocumentDef DocumentDef
        {
            // Fetched by DocumentDefId on first read and then kept, so changing DocumentDefId
            // afterwards does not refresh it.
            get { return _documentDef ?? (_documentDef = DbObject<DocumentDef>.Get(DocumentDefId)); }
        }
    }
}
