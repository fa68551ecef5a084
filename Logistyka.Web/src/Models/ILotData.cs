/*
 * Lot data: id, shortcut, available quantity and unit, plus a settable taken quantity and lot.
 */
using Hydra.Core;

namespace Logistyka.Web.Models
{
    public interface ILotData
    {
        int Id { get; }
        string Shortcut { get; }
        double AvaliableQty { get; }
        string Um { get; }
        double TakenQty { get; set; }
        ILot Lot { get; set; }
    }
}
