/*
 * Values are implicit, 0 to 4 in declaration order, so reordering members changes their numbers.
 */
namespace Hydra.Enova
{
	/// <summary>
	/// Тип цены
	/// </summary>
	public enum PriceType
	{
		Undefined,
		Net,
		Gross,
		GrossMinusNet,
		Contractor
	}
}
