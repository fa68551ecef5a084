using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Rodzaj dokumentów zakupu.
	/// </summary>
	[DbTable("HM.DK", "typ=110")]
	public class PurchaseDocumentKind : HmObject<PurchaseDocumentKind>
	{
	}
}
