/*
 * An unset field holds None, value 0; the four named kinds take values 1 to 4.
 */
namespace Hydra.Enova
{
	/// <summary>
	/// Тип номенклатуры
	/// </summary>
	public enum ArticleType
	{
		None = 0,

		/// <summary>
		/// Товар
		/// </summary>
		Article = 1,

		/// <summary>
		/// Услуга
		/// </summary>
		Service = 2,

		/// <summary>
		/// Receptura
		/// </summary>
		Recipe = 3,

		/// <summary>
		/// Produkt
		/// </summary>
		Product = 4
	}
}
