/*
 * Struktura (source BOM) of an item, copied into the work order lines that make it.
 */
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("Bom")]
    public class BOM : BomBase<BOM>
    {
        protected override DbSet<BOMLine> LoadLines()
        {
            return IsNew ? new DbSet<BOMLine>() : DbObject<BOMLine>.Where(l => l.SourceBomId == Id).OrderBy(l => l.LineNr).Load();
        }

        protected override void SetOwner(BOMLine line)
        {
            line.SourceBomId = Id;
        }
    }
}
