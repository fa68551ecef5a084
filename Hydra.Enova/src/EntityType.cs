/*
 * Codes 0 to 5; an unset field reads as Krajowy, value 0.
 */
namespace Hydra.Enova
{
	/// <summary>Вид контрагента по стране</summary>
	public enum EntityType
	{
		Krajowy = 0,
		Eksportowy = 1,
		EksportowyPodróżny = 2,
		Unijny = 3,
		UnijnyTrójstronny = 4,
		BezVAT = 5
	}
}
