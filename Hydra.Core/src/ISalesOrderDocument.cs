/*
 * Commercial document for a sales order with a cleared flag and a consignee address.
 */
namespace Hydra.Core
{
  public interface ISalesOrderDocument : ICommercialDocument
  {
    bool IsCleared { get; }

    IAddress ConsigneeAddress { get; }
  }
}
