/*
 * Codes 0 to 2; an unset field holds None, value 0.
 */
using Worm;

namespace Hydra.Enova
{
	/// <summary>
	/// Тип позиции веедомости Рецепта
	/// </summary>
	public enum RecipeLineType
	{
		None = 0,
		Component = 1,
		Product = 2
	}
}
