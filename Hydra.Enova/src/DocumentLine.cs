/*
 * Gives trade document lines, shared across concrete line types through the two generic
 * parameters, their column mapping, lazy links to the owning document and article, and derived
 * money and quantity values. RecalcValues ties the amounts together: it fills in a missing net or
 * gross total, derives a unit price from it, then rebuilds the net, gross and VAT totals from that
 * price. The quantity still open is the line quantity minus what child relation lines for this
 * line account for.
 */
using System;
using Worm;
using Hydra.Core;
using System.Linq;

namespace Hydra.Enova
{
	public abstract class DocumentLine<TDoc, TLine> : EnovaObject<TLine>, IEnovaDocumentLine where TDoc : LinedDocument<TDoc, TLine>, IDocument, new() where TLine : DocumentLine<TDoc, TLine>, new()
	{
		#region Properties
		[DbField("Dokument")]
		public int DocumentId { get; set; }

		private TDoc _document;
		/// <summary>
		/// Setting the document also sets DocumentId, to ZeroId for null, so the id and the cached
		/// object stay in step; the getter loads by DocumentId only while nothing is cached.
		/// </summary>
		[DbForeignKey("Dokument")]
		public TDoc Document { get => _document ?? (_document = DbObject<TDoc>.Get(DocumentId)); set { DocumentId = value?.Id ?? DbObject.ZeroId; _document = value; } }
        IDocument IDocumentLine.Document => Document;

		[DbField("Ident")]
		public int LineNr { get; set; }

		[DbField("Lp")]
		public int OrdinalNo { get; set; }

		[DbField("Nazwa")]
		public string Name { get; set; }

		[DbField("Opis")]
		public string Description { get; set; }

		[DbField("Towar")]
		public int ArticleId { get; set; }

		private Article _article;
		[DbForeignKey("Towar")]
        public Article Article { get => _article ?? (_article = DbObject<Article>.Get(ArticleId)); set { ArticleId = (value != null) ? value.Id : DbObject.ZeroId; _article = value; } }
        IArticle IDocumentLine.Article { get => Article; set => Article = (Article)value; }

		[DbField("IloscValue")]
		public double Quantity { get; set; }

		[DbField("IloscSymbol", 10)]
		public string Um { get; set; }

		[DbField("IloscMagazynuValue")]
		public double BaseUmQuantity { get; set; }

		[DbField("IloscMagazynuSymbol", 10)]
		public string BaseUm { get; set; }

		[DbField("SumaNetto")]
		public decimal NetValue { get; set; }

		[DbField("SumaVat")]
		public decimal VatValue { get; set; }

		[DbField("SumaBrutto")]
		public decimal GrossValue { get; set; }

		[DbField("CenaSymbol")]
		public string Currency { get; set; }

		[DbField("CenaValue")]
		public double PriceValue { get; set; }

		[DbField("Rabat")]
		public decimal DiscountPercent { get; set; }

		[DbField("Data")]
		public DateTime Date { get; set; }

		[DbField("WspolczynnikNum")]
		public int RateNum { get; set; }

		[DbField("WspolczynnikDen")]
		public int RateDen { get; set; }

		/// <summary>
		/// With RateNum 3 and RateDen 2, Rate is 1.5 and RateFraction is "3/2".
		/// </summary>
		public decimal Rate { get { return (decimal)RateNum / (decimal)RateDen; } }

		public string RateFraction { get { return string.Format("{0}/{1}", RateNum, RateDen); } }


		public string FullName
		{
			get
			{
				return Name + Description;
			}
		}

		private DbSet<DocumentRelationLine> _childRelations;
        /// <summary>
        /// A line is matched here by its DocumentId together with LineNr; the set is loaded once,
        /// so relation lines added later are not seen by this instance.
        /// </summary>
        public DbSet<DocumentRelationLine> ChildRelations => _childRelations ?? (_childRelations = DbObject<DocumentRelationLine>.Where(drl => (drl.ParentId == DocumentId) && (drl.ParentLineNr == LineNr)).Load());

		public CurrencyValue Price { get => new CurrencyValue(PriceValue, Currency); set { PriceValue = (double)value.Value; Currency = value.Currency.Name; } }

		public CurrencyValue Gross { get => new CurrencyValue(GrossValue); set => GrossValue = value.Value; }
		public CurrencyValue Net { get => new CurrencyValue(NetValue); set => NetValue = value.Value; }
		public CurrencyValue Vat { get => new CurrencyValue(VatValue); set => VatValue = value.Value; }
		public double ClearedQuantity { get => ChildRelations.Sum(cr => cr.Quantity); }

		/// <summary>
		/// With Quantity 10 and child relation quantities 4 and 3, ClearedQuantity is 7 and
		/// RemainingQuantity is 3.
		/// </summary>
		public double RemainingQuantity => Quantity - ClearedQuantity;
		#endregion

		public void RecalcValues(bool isGrossPrice, int pricePrecission)
		{
			// Multiplier between net and gross: with Percent 0.23 it is 1.23.
			var vatPercent = 1 + Article.VatDef.Percent;
			var quant = (decimal)Quantity;

			// Popraw pole netto/brutto
			if (isGrossPrice)
			{
				if (Gross <= 0 && Net > 0) { Gross = Net * vatPercent; }
			}
			else
			{
				if (Net <= 0 && Gross > 0) { Net = Gross / vatPercent; }
			}

			// Przelicz wartosci
			if (quant > 0)
			{
				var grossOrNet = isGrossPrice ? Gross : Net;
				// A precision of -1 means use the article's own price precision.
				int pp = pricePrecission == -1 ? Article.PricePrecission : pricePrecission;

				// The unit price comes from the total on the chosen basis; when quant is zero or
				// less the existing Price is kept and only the totals below are rebuilt from it.
				Price = (grossOrNet / quant).Round(pp);
			}
			var v = Price * quant;
			if (isGrossPrice)
			{
				// Worked case with gross prices, Gross 123, Net 0, quantity 3, precision 2,
				// multiplier 1.23: Price 41.00, Gross 123.00, Net 100.00, VAT 23.00.
				Gross = v.Round(2, MidpointRounding.AwayFromZero);
				Net = (Gross / vatPercent).Round(2);
			}
			else
			{
				Net = v;
				Gross = (Net * vatPercent).Round(2);
			}
			// VAT is derived from the final Gross and Net, after both have been rounded.
			Vat = Gross - NetValue;
		}
	}
}
