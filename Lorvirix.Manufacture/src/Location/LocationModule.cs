using System.Collections.Generic;
using Worm;

namespace Lorvirix.Manufacture.Location
{
    /// <summary>
    /// The tables of the locations and their stock.
    /// </summary>
    public class LocationModule : WormModule
    {
        public override IEnumerable<TableAdapter> RegisteredAdapters
        {
            get
            {
                yield return DbObject<Location>.Adapter;
                yield return DbObject<Stock>.Adapter;
            }
        }
    }
}
