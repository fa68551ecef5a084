/*
 * Registers the table adapters for serial numbers with Worm: those of serial definitions first,
 * then those of serials.
 */
using System.Collections.Generic;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// The tables of the serial numbers.
    /// </summary>
    public class SerialModule : WormModule
    {
        public override IEnumerable<TableAdapter> RegisteredAdapters
        {
            get
            {
                yield return DbObject<SerialDefinition>.Adapter;
                yield return DbObject<Serial>.Adapter;
            }
        }
    }
}
