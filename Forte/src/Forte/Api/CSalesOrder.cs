using Worm;

namespace Forte.Api
{
    /// <summary>
    /// Binds sales orders to their host type name and base id.
    /// </summary>
    [HmType("BDokumentZo",HmBase.SalesOrderDocument)]
    public sealed class CSalesOrder: CDocument
    {
       
    }
}
