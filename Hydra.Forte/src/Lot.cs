using System;
using System.Linq;
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Partia (dostawa) towaru w magazynie.
	/// </summary>
	[DbTable("HM.DW")]
	public sealed class Lot : HmObject<Lot>, ILot
	{
		Article _article;
		Store _store;
		Contractor _supplier;

		#region DB FIELDS

		/// <summary>
		/// Data przyjęcia partii.
		/// </summary>
		[DbField("data")]
		public DateTime Date { get; set; }

		/// <summary>
		/// Id towaru.
		/// </summary>
		[DbField("idtw")]
		public int ArticleId { get; set; }

		/// <summary>
		/// Id magazynu.
		/// </summary>
		[DbField("magazyn")]
		public int StoreId { get; set; }

		/// <summary>
		/// Id dokumentu magazynowego, który przyjął partię.
		/// </summary>
		[DbField("iddkmg")]
		public int DocumentId { get; set; }

		/// <summary>
		/// Id dostawcy.
		/// </summary>
		[DbField("khid")]
		public int SupplierId { get; set; }

		/// <summary>
		/// Ilość przyjęta.
		/// </summary>
		[DbField("ilosc")]
		public double Quantity { get; set; }

		/// <summary>
		/// Ilość pozostała w partii.
		/// </summary>
		[DbField("stan")]
		public double Available { get; set; }

		#endregion

		public IArticle Article
		{
			get { return _article ?? (_article = DbObject<Article>.GetOrCreate(ArticleId)); }
		}

		public IStore Store
		{
			get { return _store ?? (_store = DbObject<Store>.GetOrCreate(StoreId)); }
		}

		public IContractor Supplier
		{
			get { return _supplier ?? (_supplier = DbObject<Contractor>.Get(SupplierId)); }
		}

		/// <summary>
		/// Stan towaru na dzień we wszystkich magazynach.
		/// </summary>
		public static double GetQuantity(Article article, DateTime date)
		{
			return GetQuantity(Where(lot => lot.ArticleId == article.Id && lot.Date <= date).Load(), date);
		}

		/// <summary>
		/// Stan towaru na dzień w magazynie.
		/// </summary>
		public static double GetQuantity(Article article, Store store, DateTime date)
		{
			return GetQuantity(Where(lot => lot.ArticleId == article.Id && lot.StoreId == store.Id && lot.Date <= date).Load(), date);
		}

		/// <summary>
		/// Ilość przyjęta w partiach pomniejszona o rozchody z nich (powiązania z innymi dokumentami niż przyjęcie) do dnia włącznie.
		/// </summary>
		private static double GetQuantity(DbSet<Lot> lots, DateTime date)
		{
			if (lots.Count == 0)
				return 0;

			var outgoes = DbObject<LotRel>.WhereIn(rel => rel.LotId, lots.Select(lot => lot.Id)).Where(rel => rel.IssueDate <= date).Load();

			return lots.Sum(lot => lot.Quantity - outgoes.Where(rel => rel.LotId == lot.Id && rel.DocumentId != lot.DocumentId).Sum(rel => rel.Quantity));
		}
	}
}
