using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Rodzaj dokumentów sprzedaży.
	/// </summary>
	[DbTable("HM.DK", "typ=110")]
	public class SalesDocumentKind : HmObject<SalesDocumentKind>
	{
	}
}
