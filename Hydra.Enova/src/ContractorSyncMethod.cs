/*
 * Six sync options numbered 0 to 5; an unset field holds value 0.
 */
namespace Hydra.Enova
{
	public enum ContractorSyncMethod
	{
		KontrahentaIOdbiorcę = 0,

		TylkoKontrahenta = 1,

		TylkoOdbiorcę = 2,

		NiePrzenosić = 3,

		PłatnikLubKontrahent = 4,

		KontrahentIOdbiorca = 5
	}
}
