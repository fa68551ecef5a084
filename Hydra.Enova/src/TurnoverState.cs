/*
 * Explicit codes with gaps: 0 to 3, then 11, 12 and 20.
 */
namespace Hydra.Enova
{
	/// <summary>
	/// Тип оборота
	/// </summary>
	public enum TurnoverState
	{
		Brak = 0,
		Ilości = 1,
		Wartości = 2,
		StornoZasobu = 3,
		StornoPrzychodu = 11,
		StornoRozchodu = 12,
		Stornowany = 20
	}
}
