/*
 * Zamówienie sprzedaży (order from a customer) in the ERP that work orders are made for.
 */
using Hydra.Enova;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("DokHandlowe", "Kategoria=302", TableFlags.NoDefaultSchema)]
    public class SalesOrder : LinedDocument<SalesOrder, SalesOrderLine>
    {
    }
}
