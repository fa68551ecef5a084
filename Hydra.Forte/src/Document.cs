/*
 * Base for Forte HM documents that maps header columns to properties. Short flag columns are
 * exposed as booleans, and referenced objects are fetched on first read and cached. Reference
 * setters store only the key and clear the cache, so the next read loads the object for the new
 * key. The abstract Base names the HM base which, together with Id, locates the document's
 * transaction, links and note.
 */
using System;
using Forte.Api;
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
	public abstract class Document<TDoc>
		: CategorizedObject<TDoc>
		where TDoc : Document<TDoc>, IHmDocument, new()
	{
		#region Fields
		// Immediate values
		[DbField("typ")]
		public short Type { get; set; }
		
		[DbField("flag")]
		public short Flags { get; set; }

		[DbField("seria")]
		public string SeriesDefShortcut { get; set; }

		[DbField("serianr")]
		public int Serial { get; set; }

		[DbField("typ_dk")]
		public string DocumentDefShortcut { get; set; }

		[DbField("data")]
		public DateTime Date { get; set; }

		[DbField("khid", FieldFlags.AllowNull)]
		public int? ContractorId { get; set; }

		[DbField("khadid", FieldFlags.AllowNull)]
		public int? ContractorAddressId { get; set; }

		[DbField("opis", 80)]
		public string Description { get; set; }

		[DbField("netto")]
		public double NetValue { get; set; }

		[DbField("ok")]
		public short Cleared { get; set; }

		[DbField("bufor")]
		public short IsBuffer { get; set; }

		[DbField("anulowany")]
		public short IsCanceled { get; set; }

		[DbField("guid")]
		public Guid Guid { get; set; }

		// Cached values
		private DocumentDef _documentDef;
		private DocumentSeriesDef _seriesDef;
		private Contractor _contractor;
		private IAddress _contractorAddress;
		private Transaction _transaction;
		private DbSet<LooseLink> _links;
		private Note _note;
		private DrDocument _drDocument;
		#endregion

		#region Properties

		public bool IsCleared
		{
			// Any nonzero value counts as true; the setter writes 1 or 0.
			get { return Cleared != 0; }
			set { Cleared = value ? (short) 1 : (short) 0; }
		}

		public CurrencyValue Net
		{
			get { return new CurrencyValue(NetValue); }
			// Converts the decimal amount to double, which can lose precision for values a double
			// cannot represent exactly.
			set { NetValue = (double) value.Value; }
		}

		public IDocumentDef DocumentDef
		{
			get
			{
				// Definitions are looked up by shortcut. Assigning null through the setter stores
				// an empty shortcut.
				return _documentDef ?? (_documentDef = HmObject<DocumentDef>.GetOrCreate(DocumentDefShortcut));
			}
			set
			{
				DocumentDefShortcut = value == null ? "" : value.Shortcut;
				_documentDef = null;
			}
		}

		public DocumentSeriesDef SeriesDef
		{
			get
			{
				return _seriesDef ?? (_seriesDef = DocumentSeriesDef.GetOrCreate(SeriesDefShortcut));
			}
			set
			{
				SeriesDefShortcut = (value == null ? "" : value.Shortcut);
				_seriesDef = null;
			}
		}

		public IContractor Contractor
		{
			get
			{
				// The nullable ContractorId is passed to GetOrCreate as it is.
				return _contractor ?? (_contractor = Worm.DbObject<Contractor>.GetOrCreate(ContractorId));
			}
			set
			{
				_contractor = null;
				// The cache is cleared and, for a null value, the id becomes null. The next read
				// loads by the new id.
				ContractorId = value == null ? (int?) null : value.Id;
			}
		}

		public IAddress ContractorAddress
		{
			get
			{
				return _contractorAddress ?? (_contractorAddress = Worm.DbObject<Address>.GetOrCreate(ContractorAddressId));
			}
			set
			{
				_contractorAddress = null;
				// Reads Id through IDbObject, so a non-null value must implement that interface or
				// the cast throws.
				ContractorAddressId = value == null ? (int?) null : ((IDbObject) value).Id;
			}
		}

		public abstract HmBase Base { get; }

		public Transaction Transaction
		{
			// The setter replaces only the cached Transaction; no key on this document records the
			// change.
			get { return _transaction ?? (_transaction = Hydra.Forte.Transaction.GetOrCreate(Base, Id)); }
			set { _transaction = value; }
		}

		public DbSet<LooseLink> Links
		{
			// Loads the links where this document is the first side, once.
			get { return _links ?? (_links = LinkBase<LooseLink>.GetLinks(Base, Id)); }
		}

		public Note Note
		{
			get { return _note ?? (_note = Hydra.Forte.Note.GetNote(Base, Id)); }
		}

		public DrDocument DrDocument
		{
			get
			{
				// Found by Guid rather than by Id, and cached.
				return _drDocument ?? (_drDocument = DrDocument.Get(Guid));
			}
		}
		#endregion
	}
}
