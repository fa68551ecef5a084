using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Rodzaj zamówień własnych.
	/// </summary>
	[DbTable("HM.ZO", "typ=110")]
	public class PurchaseOrderDocumentKind : HmObject<PurchaseOrderDocumentKind>
	{
	}
}
