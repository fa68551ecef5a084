/*
 * Maps MagDefDokRights rows, each linking a store id to a document definition id. Load returns
 * every row for one DocumentDef, matched on its Id.
 */
namespace Hydra.Enova
{
    using System;
    using System.Linq.Expressions;

    using Worm;

    [DbTable("MagDefDokRights", TableFlags.ReadOnly | TableFlags.Preload)]
    public sealed class DocumentDefStoreRel : DbObject<DocumentDefStoreRel>
    {
        [DbField("Magazyn")]
        public int StoreId { get; set; }

        [DbField("Definicja")]
        public int DocumentDefId { get; set; }

        public static DbSet<DocumentDefStoreRel> Load(DocumentDef documentDef)
        {
            Expression<Func<DocumentDefStoreRel, bool>> exp =
            dds => dds.DocumentDefId == documentDef.Id;

            return DbObject<DocumentDefStoreRel>.Where(exp).Load();
        }
    }
}
