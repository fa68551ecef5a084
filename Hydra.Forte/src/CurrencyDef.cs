/*
 * Declares an HmObject subtype with no members of its own, bound by attribute to HM.TW with
 * "typ=109".
 */
using Worm;

namespace Hydra.Forte
{
	[DbTable("HM.TW", "typ=109")]
	public class CurrencyDef : HmObject<CurrencyDef>
	{
	}
}
