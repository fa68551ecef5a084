using System.Collections.Generic;

namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// A bill of materials: the lines of items that a batch of its product takes and gives.
    /// </summary>
    public interface IBOM
    {
        IEnumerable<BOMLine> Lines { get; }

        decimal BatchSize { get; }

        string Shortcut { get; }
    }
}
