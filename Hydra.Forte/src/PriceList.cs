using System;
using System.Linq;
using System.Linq.Expressions;
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Klasa reprezentujaca tabele słownikową cenników.
	/// </summary>
	[DbTable("HM.CK")]
	public class PriceList : DbObject<PriceList>
	{
		private DbSet<Price> _prices;

		#region Field wrappers
		/// <summary>
		/// Skrócona nazwa cennika.
		/// </summary>
		[DbField("kod")]
		public string Shortcut { get; set; }

		/// <summary>
		/// Opis cennika.
		/// </summary>
		[DbField("opis")]
		public string Description { get; set; }

		/// <summary>
		/// Data od. (DATAOD)
		/// </summary>
		[DbField("dataod")]
		public DateTime StartDate {get;set;}


		/// <summary>
		/// Data do. (DATADO)
		/// </summary>
		[DbField("datado")]
		public DateTime EndDate {get;set;}


		/// <summary>
		/// Czy dostępny dla wszystkich
		/// Jeżeli true cennik jest dostępny dla wszystkich kontrahentów, 
		/// w celu ograniczenia cennika do wybranych kontrahentów należy opis zmienić na false i określic grupy kontrahentów
		/// (KONTRAH)
		/// </summary>
		[DbField("kontrah")]
		public short IsForAllContractors {get;set;}

		#endregion

		/// <summary>
		/// Ceny wybranego cennika
		/// </summary>
		public DbSet<Price> Prices
		{
			get
			{
				return _prices ?? (_prices = DbObject<Price>.Where( 

				                                   (price ) =>  price.PriceListId == this.Id
					) .Load());
			}
		}
		/// <summary>
		/// Metoda wyszukująca cennik po jego skróceniu
		/// </summary>
		/// <param name="shortcut">Skrócona nazwa cennika</param>
		/// <returns></returns>
		public static PriceList Get(string shortcut)
		{
			return GetCached(pl => string.Equals(pl.Shortcut, shortcut, StringComparison.OrdinalIgnoreCase)) ??
				   Get( (pl) => pl.Shortcut == shortcut);
		}

		/// <summary>
		/// Metoda wyszukująca cennik po jego skróceniu i sprawdzająca czy dostępny jest dla kontrahenta
		/// </summary>
		/// <param name="shortcut">Skrócona nazwa cennika</param>
		/// <param name="contractor">Sprawdzany kontrahent</param>
		/// <returns></returns>
		public static PriceList Get( string shortcut, IContractor contractor )
		{
			var contrLists = ContractorPriceList.LoadPriceListIds( contractor );

			return WhereIn( (pl) => pl.Id, contrLists ).Where( (pl) => pl.Shortcut == shortcut ).Get();
		}
	}
}
