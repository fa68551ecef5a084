/*
 * Codes 0 to 5 in declaration order; an unset value reads as None.
 */
using Worm;
namespace Hydra.Enova
{
	public enum RelationIssue
	{
		None = 0,
		Partial = 1,
		FullInParts = 2,
		Full = 3,
		Canceled = 4,
		/// <summary>
		/// Rezygnacja pozostałości [dla przesuniec mag, przychody, rozchody, produkcja, zwroty]
		/// </summary>
		RestCanceled = 5,
	}
}
