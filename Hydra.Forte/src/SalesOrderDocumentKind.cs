using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Rodzaj zamówień obcych.
	/// </summary>
	[DbTable("HM.ZO", "typ=110")]
	public class SalesOrderDocumentKind : HmObject<SalesOrderDocumentKind>
	{
	}
}
