/*
 * Maps an enova trade document row onto typed properties through DbField column names, for
 * concrete document classes to inherit. The related definition, store, contractor, consignee and
 * delivery location are loaded lazily from their id properties and cached in private fields. The
 * reference setters write the id and the cache together. ChangeState, Delete and UpdateEwidDoc
 * follow one sequence: load enova, open a session, change the live DokumentHandlowy with the same
 * Id inside an edit transaction, process session events, commit, save, then Reload this object.
 * Any exception becomes an error in the returned Result instead of propagating.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Hydra.Core;
using Worm;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Kasa;
using Soneta.Zadania;

namespace Hydra.Enova
{
    /// <summary>
    /// Document table.
    /// </summary>
    public abstract class Document<TDoc> : NamedEnovaObject<TDoc> where TDoc : Document<TDoc>, IDocument, new()
    {
        /// <summary>
        /// Document numer generated from NumerNumer and NumerSeria and/or patern.
        /// </summary>
        [DbField("NumerPelny")]
        public override string Shortcut { get; set; }
        
        /// <summary>
        /// Document numer generated from NumerNumer and NumerSeria and/or patern.
        /// </summary>
        [DbField("NumerPelny")]
        public override string Name { get; set; }

        /// <summary>
        /// Document definition JOIN with DefDokHan table.
        /// </summary>
        [DbField("Definicja")]
        public int DocumentDefId { get; set; }
        
        /// <summary>
        /// Document serial number.
        /// </summary>
        [DbField("NumerNumer")]
        public int Serial { get; set; }
        
        /// <summary>
        /// Release date.
        /// </summary>
        [DbField("Data")]
        public DateTime Date { get; set; }
        
        /// <summary>
        /// Operation date.
        /// </summary>
        [DbField("DataOperacji")]
        public DateTime OperationDate { get; set; }

        /// <summary>
        /// Document store JOIN with Store table.
        /// </summary>
        [DbField("Magazyn")]
        public int StoreId { get; set; }
        
        /// <summary>
        /// Document contractor JOIN with Contractor table.
        /// </summary>
        [DbField("Kontrahent")]
        public int ContractorId { get; set; }
        
        /// <summary>
        /// Document consignee JOIN with Contractor table.
        /// </summary>
        [DbField("Odbiorca")]
        public int ConsigneeId { get; set; }
        
        /// <summary>
        /// Document description.
        /// </summary>
        [DbField("Opis", 2147483647)]
        public string Description { get; set; }
        
        /// <summary>
        /// Document net value.
        /// </summary>
        [DbField("SumaNetto")]
        public decimal NetValue { get; set; }
        
        /// <summary>
        /// Document vat value.
        /// </summary>
        [DbField("SumaVat")]
        public decimal VatValue { get; set; }
        
        /// <summary>
        /// Document gross value.
        /// </summary>
        [DbField("SumaBrutto")]
        public decimal GrossValue { get; set; }
        
        /// <summary>
        /// Document state.
        /// </summary>
        [DbField("Stan")]
        public DocumentState State { get; set; }
        
        /// <summary>
        /// Print symbol.
        /// </summary>
        [DbField("SymbolKasy")]
        public string PrinterCode { get; set; }
        
        /// <summary>
        /// Document type.
        /// </summary>
        [DbField("Kategoria")]
        public DocumentType DocumentType { get; set; }
        
        /// <summary>
        /// Lot type.
        /// </summary>
        [DbField("TypPartii")]
        public LotType LotType { get; set; }
        
        /// <summary>
        /// Lot direction.
        /// </summary>
        [DbField("KierunekMagazynu")]
        public LotDirection Direction { get; set; }
        
        /// <summary>
        /// Foreign document numer.
        /// </summary>
        [DbField("ObcyNumer")]
        public string ForeignNumber { get; set; }
        
        /// <summary>
        /// Document confirmation.
        /// </summary>
        [DbField("Potwierdzenie")]
        public DocumentConfirm Confirm { get; set; }

        /// <summary>
        /// Currency symbol of document total gross value.
        /// </summary>
        [DbField("BruttoCySymbol")]
        public string Currency { get; set; }

        /// <summary>
        /// Consignee delivery address.
        /// </summary>
        [DbField("OdbiorcaMiejsceDostawy")]
        public int ConsigneeAddressId { get; set; }

        /// <summary>
        /// Only the amount is passed to CurrencyValue; the Currency symbol property is not used
        /// here.
        /// </summary>
        public CurrencyValue Net => new CurrencyValue(NetValue);

        /// <summary>
        /// Gross is computed from the net and VAT sums instead of reading GrossValue. NetValue 100
        /// and VatValue 23 give 123.
        /// </summary>
        public CurrencyValue Gross => new CurrencyValue(NetValue + VatValue);

        public CurrencyValue Vat => new CurrencyValue(VatValue);

        private Location _location;
		/// <summary>
		/// Resolved from ConsigneeAddressId on first read and kept afterwards. Changing
		/// ConsigneeAddressId later does not refresh a Location that is already loaded.
		/// </summary>
		public Location Location => _location ?? (_location = Location.Get(ConsigneeAddressId));

		private DocumentDef _documentDef;
		/// <summary>
		/// The getter fetches or creates the definition by DocumentDefId once and caches it. The
		/// setter reads value.Id and casts, so it needs a non-null value that is a DocumentDef. It
		/// updates the id and the cache together so both stay consistent.
		/// </summary>
		[DbForeignKey("Definicja", typeof(DocumentDef))]
		public IDocumentDef DocumentDef
		{
			get { return _documentDef ?? (_documentDef = DbObject<DocumentDef>.GetOrCreate(DocumentDefId)); }
			set
			{
				DocumentDefId = value.Id;
				_documentDef = (DocumentDef)value;
			}
		}

		private Store _store;
		/// <summary>
		/// Same pattern as DocumentDef: lazy load by StoreId, and the setter requires a non-null
		/// Store instance.
		/// </summary>
		[DbForeignKey("Magazyn", typeof(Store))]
		public IStore Store
		{
			get { return _store ?? (_store = DbObject<Store>.GetOrCreate(StoreId)); }
			set
			{
				StoreId = value.Id;
				_store = (Store)value;
			}
		}

		private Contractor _contractor;
		/// <summary>
		/// Contractor and Consignee both load Contractor rows, one from ContractorId and one from
		/// ConsigneeId, each with its own cache field.
		/// </summary>
		[DbForeignKey("Kontrahent", typeof(Contractor))]
		public IContractor Contractor
		{
			get { return _contractor ?? (_contractor = DbObject<Contractor>.GetOrCreate(ContractorId)); }
			set
			{
				ContractorId = value.Id;
				_contractor = (Contractor)value;
			}
		}

		private Contractor _consignee;
		[DbForeignKey("Odbiorca", typeof(Contractor))]
		public IContractor Consignee
		{
			get { return _consignee ?? (_consignee = DbObject<Contractor>.GetOrCreate(ConsigneeId)); }
			set
			{
				ConsigneeId = value.Id;
				_consignee = (Contractor)value;
			}
		}

        /// <summary>
        /// Changes document state.
        /// </summary>
        /// <returns>Result of change state.</returns>
        public Result ChangeState(DocumentState newState)
        {
            Result result = new Result();
            // A request for the current state is refused before any enova session is opened, so no
            // transaction or save takes place.
            if (State == newState)
            {
                return result.AddError($"Błąd. Stan dokumentu zgodny z nowym {newState.GetDescription()}");
            }
            try
            {
                // EnovaLoader.Load runs before CreateSession in every session-based method here.
                EnovaLoader.Load();
                using (Soneta.Business.Session session = EnovaLoader.CreateSession())
                {
                    var hm = HandelModule.GetInstance(session);
                    // Changes are made inside the edit transaction returned by Logout(true), and
                    // the document is looked up by this object's Id.
                    using (var tr = session.Logout(true))
                    {
                        var documents = hm.DokHandlowe;
                        var doc = documents[Id];
                        // The cast goes through int, so DocumentState numbers must equal the
                        // StanDokumentuHandlowego numbers. Approved (1) becomes the enova state
                        // whose value is 1.
                        doc.Stan = (StanDokumentuHandlowego)(int)newState;
                        // Pending session events are processed before the transaction commits, and
                        // the session is saved only after the commit.
                        session.Events.Invoke();
                        tr.Commit();
                    }
                    session.Save();
                }
                // Reload runs after the session is disposed, so this object picks up the saved
                // state. If anything earlier throws, Reload is skipped and the object keeps its
                // old values.
                Reload();
            }
            catch (Exception ex)
            {
                result.AddError(ex);
            }
            return result;
        }

        public override Result Delete()
        {
	        // Uses the loader's default credential; the work itself is done by Action through the
	        // credential overload.
	        return Delete(EnovaLoader.DefaultCredential);
        }

        protected override Result Action(SessionCredential credential, OperationType action)
        {
            Result result = new Result();
            try
            {
                EnovaLoader.Load();
                // Data stays 0 unless a document was actually deleted, in which case it holds that
                // document's enova ID.
                result.Data = 0;
                DokumentHandlowy doc = null;
                using (Soneta.Business.Session session = EnovaLoader.CreateSession(credential))
                {
                    var hm = HandelModule.GetInstance(session);
                    using (var tr = session.Logout(true))
                    {
                        var documents = hm.DokHandlowe;
                        switch (action)
                        {
                            // Only Delete is handled. Any other action records an error, yet the
                            // transaction is still committed and the session saved, with no
                            // changes.
                            case OperationType.Delete:
                                doc = documents[Id];
                                doc.Delete();
                                break;
                            default:
                                result.AddError($"Akcja:{action} obiektu:{GetType()} nieobsługiwana");
                                break;
                        }
                        session.Events.Invoke();
                        tr.Commit();
                    }
                    session.Save();
                }
                // doc is null when the action was not Delete, which leaves Data at 0.
                if (doc != null)
                    result.Data = doc.ID;
                Reload();
            }
            catch (Exception ex)
            {
                result.AddError(ex);
            }
            return result;
        }

        /// <summary>
        /// Udate ewidence amounts foe current document.
        /// </summary>
        public Result UpdateEwidDoc()
        {
	        var result = new Result();
	        try
	        {
		        EnovaLoader.Load();
		        using (Soneta.Business.Session session = EnovaLoader.CreateSession())
		        {
			        var hm = HandelModule.GetInstance(session);
			        using (ITransaction tr = session.Logout(true))
			        {
				        var documents = hm.DokHandlowe;
				        var doc = documents[Id];
				        // Only the first linked evidence document is refreshed. When there is
				        // none, the null-conditional call does nothing and the empty transaction
				        // still commits.
				        doc.DokumentyEwidencji.FirstOrDefault()?.OdswiezWartosc();
				        session.Events.Invoke();
				        tr.Commit();
			        }
			        session.Save();
		        }
		        Reload();
	        }
	        catch (Exception ex)
	        {
		        result.AddError(ex);
	        }
			return result;
        }
    }
}
