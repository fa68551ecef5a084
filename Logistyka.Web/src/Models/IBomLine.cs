/*
 * A BOM line with its component, id and settable lot list, plus an AllocateFifo operation.
 */
using System.Collections.Generic;
using Lorvirix.Manufacture.Business;

namespace Logistyka.Web.Models
{
    public interface IBomLine
    {
        Component Component { get; }
        List<LotEx> Lots { get; set; }
        int Id { get; }
        void AllocateFifo();
    }
}
