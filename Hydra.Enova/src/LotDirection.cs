/*
 * Three signed codes, -1, 0 and 1, where the sign tells the two directions apart.
 */
namespace Hydra.Enova
{
	public enum LotDirection
	{
		Rozchód = -1,
		Brak = 0,
		Przychód = 1,
	}
}
