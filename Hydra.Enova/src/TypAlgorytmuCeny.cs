/*
 * Eleven explicit, contiguous values from 0 to 10, one per algorithm; because each number is
 * written out, adding a member anywhere leaves existing values unchanged.
 */
namespace Hydra.Enova
{
	/// <summary>
	/// Алгоритмы получения цены
	/// </summary>
	public enum TypAlgorytmuCeny
	{
		CenyWprowadzaneRęcznie = 0,
		NaPodstawieCenyBazowejNetto = 1,
		NaPodstawieCenyBazowejBrutto = 2,
		WyrażenieJakoCenaNetto = 3,
		WyrażenieJakoCenaBrutto = 4,
		KodMetody = 5,
		CechaTowaruJakoCenaNetto = 6,
		CechaTowaruJakoCenaBrutto = 7,
		NaPodstawieOstatniejCenyZakupu = 8,
		NaPodstawieOstatniejCenySprzedaży = 9,
		NaPodstawieOstatniejCenyZakupuKontrahenta = 10
	}
}
