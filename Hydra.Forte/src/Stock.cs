/*
 * Reads and builds stock figures for articles from HM.SM rows, each keyed by article and store.
 * The internal overload of GetOrCreate, which Store.GetStock calls, returns the single row
 * matching one article and one store. The overloads that take a list of stores, or no stores, load
 * the matching rows and add them into a new Stock that is never saved. The dated overloads skip
 * HM.SM and take their quantity from Lot instead.
 */
using System;
using Worm;
using Hydra.Core;
using System.Collections.Generic;
using System.Linq;

namespace Hydra.Forte
{
	/// <summary>
	/// Represents stock in tovar table.
	/// </summary>
	[DbTable("HM.SM")]
	public class Stock : DbObject<Stock>, IStock
	{
		#region DB FIELDS

		[DbField("stan")]
		public double Quantity { get; set; }

		[DbField("stanHandl")]
		public double Available { get; set; }

		[DbField("idtw")]
		public int ArticleId { get; set; }

		[DbField("magazyn")]
		public int StoreId { get; set; }

		[DbField("wartosc")]
		public double Value { get; set; }

		#endregion

		internal static Stock GetOrCreate(IArticle article, IStore store)
		{
			return GetOrCreate(s => s.ArticleId == article.Id && s.StoreId == store.Id);
		}

		/// <summary>
		/// The result keeps StoreId 0 because it stands for the total of all the listed stores.
		/// </summary>
		public static IStock GetOrCreate(Article article, IEnumerable<IStore> stores)
		{
			var str = new Stock();
			str.ArticleId = article.Id;

			var sm = WhereIn<int>(s => s.StoreId, stores.Select(s => s.Id)).Where(s => s.ArticleId == article.Id)
			.Load();

			return SumStocks(str, sm);
		}

		public static Stock GetOrCreate(Article article)
		{
			var str = new Stock();
			str.ArticleId = article.Id;

			DbSet<Stock> sm = Where(s => s.ArticleId == article.Id).Load();

			return SumStocks(str, sm);
		}

		/// <summary>
		/// Quantity and Available both take the lot quantity; Value and StoreId stay 0.
		/// </summary>
		public static Stock GetOrCreate(Article article, DateTime date)
		{
			double stanLot = Lot.GetQuantity(article, date);

			Stock stock = new Stock()
			{
				ArticleId = article.Id,
				Quantity = stanLot,
				Available = stanLot,
			};

			return stock;
		}

		public static Stock GetOrCreate(Article article, Store store, DateTime date)
		{
			double stanLot = Lot.GetQuantity(article, store, date);

			Stock stock = new Stock()
			{
				ArticleId = article.Id,
				StoreId = store.Id,
				Quantity = stanLot,
				Available = stanLot,
			};

			return stock;
		}
		
		/// <summary>
		/// Adds to total in place. For example, rows with Quantity 3 and 5 give 8. Empty input
		/// returns total unchanged.
		/// </summary>
		private static Stock SumStocks(Stock total, IEnumerable<Stock> stocks)
		{
			foreach (var stock in stocks)
			{
				total.Quantity += stock.Quantity;
				total.Available += stock.Available;
				total.Value += stock.Value;
			}

			return total;
		}
	}
}
