/*
 * Generic base for the lines of a lined document, mapping the shared line columns. Each line is
 * linked to its parent document, its article, an operation and its native features, each loaded
 * once and cached. Subclasses supply the VAT, the gross amount and the base used to find the
 * operation, and the cleared and remaining quantities are read from that operation.
 */
using System;
using Forte.Api;
using Hydra.Core;
using Worm;
using Worm.Features;

namespace Hydra.Forte
{
	public abstract class DocumentLine<TDoc, TLine> : HmObject<TLine>, INativeFeatures, IDocumentLine
		where TDoc : LinedDocument<TDoc, TLine>, IHmDocument, new()
		where TLine : DocumentLine<TDoc, TLine>, IDocumentLine, new()
	{
		#region Fields
		// Immediate values
		[DbField("super")]
		public int DocumentId { get; set; }

		[DbField("flag")]
		public short Flags { get; set; }

		[DbField("typ")]
		public short Type { get; set; }

		[DbField("lp")]
		public short OrdinalNo { get; set; }

		int IDocumentLine.OrdinalNo
		{
			get { return OrdinalNo; }
			// Narrowed to short for the lp column; a value outside short's range wraps in an
			// unchecked context or throws in a checked one.
			set { OrdinalNo = (short) value; }
		}

		[DbField("opis")]
		public string Description { get; set; }

		[DbField("idtw")]
		public int ArticleId { get; set; }

		[DbField("ilosc")]
		public double Quantity { get; set; }

		[DbField("jm", 8)]
		public string Um { get; set; }

		[DbField("cena")]
		public double PriceValue { get; set; }

		[DbField("wartNetto")]
		public double NetValue { get; set; }

		[DbField("data")]
		public DateTime Date { get; set; }

		[DbField("idlongname", FieldFlags.AllowNull)]
		public int? LongNameId { get; set; }


		// References
		private TDoc _document;
		private Article _article;

		// Cached values
		private Operation _operation;
		private ForteFeatureSet _nativeFeatures;
		#endregion

		#region Properties
		public string FullDescription
		{
			get
			{
				// Without a long-name id the line's own description is returned; otherwise the
				// text is fetched by that id.
				if (!LongNameId.HasValue)
				{
					return Description;
				}

				return ArticleLongName.GetName(LongNameId.Value);
			}
		}

		public TDoc Document
		{
			get
			{
				return _document ?? (_document = Worm.DbObject<TDoc>.Get(DocumentId));
			}
		}

		IDocument IDocumentLine.Document
		{
			get { return Document; }
		}

		public IArticle Article
		{
			get { return _article ?? (_article = Worm.DbObject<Article>.GetOrCreate(ArticleId)); }
			set
			{
				// Drops the cached article so that the next read loads the one matching the new
				// ArticleId.
				_article = null;
				ArticleId = value.Id;
			}
		}

		public CurrencyValue Price
		{
			get { return new CurrencyValue(PriceValue); }
			set { PriceValue = (double) value.Value; }
		}

		public CurrencyValue Net
		{
			get { return new CurrencyValue(NetValue); }
			set { NetValue = (double) value.Value; }
		}

		public abstract CurrencyValue Vat { get; set; }
		public abstract CurrencyValue Gross { get; }

		public double ClearedQuantity
		{
			get { return Operation.ClearedQuantity; }
		}

		public double RemainingQuantity
		{
			// For example, an operation quantity of 10 with 4 cleared gives 6.
			get { return (Operation.Quantity - ClearedQuantity); }
		}

		protected abstract HmBase Base { get; }

		public Operation Operation
		{
			// Looked up by this line's id within the base that the subclass supplies.
			get { return _operation ?? (_operation = Hydra.Forte.Operation.GetOrCreate(Base, Id)); }
		}

		public IFeatureSet NativeFeatures
		{
			get { return _nativeFeatures ?? (_nativeFeatures = new ForteFeatureSet(this, Adapter.ObjectType)); }
		}
		#endregion
	}
}
