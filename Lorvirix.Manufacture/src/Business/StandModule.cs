using System.Collections.Generic;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// The tables of the stands (racks) and their loads.
    /// </summary>
    public class StandModule : WormModule
    {
        public override IEnumerable<TableAdapter> RegisteredAdapters
        {
            get
            {
                yield return DbObject<StandDefinition>.Adapter;
                yield return DbObject<Stand>.Adapter;
                yield return DbObject<StandOperation>.Adapter;
            }
        }
    }
}
