using System.Linq;
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Cena towaru danego typu: podstawowa, z cennika (idck) lub rabat kontrahenta (khid).
	/// </summary>
	[DbTable("HM.CN")]
	public class Price : DbObject<Price>, IPrice
	{
		#region DB FIELDS

		/// <summary>
		/// Id towaru.
		/// </summary>
		[DbField("idtw")]
		public int ArticleId { get; set; }

		/// <summary>
		/// Typ ceny (PriceType, identyfikator definicji ceny HM.TC).
		/// </summary>
		[DbField("typ")]
		public int Type { get; set; }

		/// <summary>
		/// Id cennika; 0 dla ceny podstawowej.
		/// </summary>
		[DbField("idck")]
		public int PriceListId { get; set; }

		/// <summary>
		/// Id kontrahenta; 0 dla ceny niezwiązanej z kontrahentem.
		/// </summary>
		[DbField("khid")]
		public int ContractorId { get; set; }

		/// <summary>
		/// Cena netto (dla rabatu kontrahenta: procent rabatu).
		/// </summary>
		[DbField("netto")]
		public double NetValue { get; set; }

		/// <summary>
		/// Cena brutto.
		/// </summary>
		[DbField("brutto")]
		public double GrossValue { get; set; }

		#endregion

		public string Name
		{
			get { return DbObject<PriceDef>.Get(Type)?.Shortcut; }
		}

		public CurrencyValue Net
		{
			get { return new CurrencyValue(NetValue); }
		}

		public CurrencyValue Gross
		{
			get { return new CurrencyValue(GrossValue); }
		}

		/// <summary>
		/// Wszystkie ceny towaru.
		/// </summary>
		public static DbSet<Price> Load(Article article)
		{
			return Where(price => price.ArticleId == article.Id).Load();
		}

		/// <summary>
		/// Cena podstawowa towaru danego typu.
		/// </summary>
		public static Price Get(Article article, int priceType)
		{
			return Get(price => price.ArticleId == article.Id && price.Type == priceType && price.PriceListId == ZeroId && price.ContractorId == ZeroId);
		}

		/// <summary>
		/// Cena towaru danego typu z cennika dostępnego dla kontrahenta, a gdy jej brak cena podstawowa.
		/// </summary>
		public static Price Get(Article article, Contractor contractor, int priceType)
		{
			var priceListIds = ContractorPriceList.LoadPriceListIds(contractor).ToArray();
			if (priceListIds.Length > 0)
			{
				var price = WhereIn(p => p.PriceListId, priceListIds).Where(p => p.ArticleId == article.Id && p.Type == priceType).Get();
				if (price != null)
					return price;
			}

			return Get(article, priceType);
		}

		/// <summary>
		/// Rabat kontrahenta.
		/// </summary>
		public static Price GetDiscount(Contractor contractor)
		{
			return Get(price => price.ContractorId == contractor.Id && price.Type == (int) PriceType.ContractorDiscount);
		}
	}
}
