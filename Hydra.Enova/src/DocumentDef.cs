/*
 * Maps a trade document definition row onto an object and, for its related article, contractor and
 * store sets, computes each set on demand and caches it in a private field. Articles and
 * Contractors are filled by opening a session through EnovaLoader, reading this definition's
 * filter condition from the enova definition table, taking the ids that pass it, and loading the
 * local Article or Contractor rows with those ids. Stores come instead from DocumentDefStoreRel
 * rows linked to this definition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Worm;
using Hydra.Core;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Business;
using System.Linq;
using Soneta.Towary;

namespace Hydra.Enova
{
    [DbTable("DefDokHandlowych", true)]
	public sealed class DocumentDef : NamedEnovaObject<DocumentDef>, IDocumentDef
	{
		[DbField("Symbol")]
		public override string Shortcut { get; set; }

		[DbField("Kategoria")]
		public int Type { get; set; }

		[DbField("NumeracjaWzor")]
		public string Template { get; set; }

		[DbField("Cena")]
		public int PriceDefId { get; set; }

		private PriceDef _priceDef;
		/// <summary>
		/// Resolved once through GetOrCreate from PriceDefId and then kept; changing PriceDefId
		/// afterwards does not refresh it.
		/// </summary>
		public PriceDef PriceDef { get { return _priceDef ?? (_priceDef = DbObject<PriceDef>.GetOrCreate(PriceDefId)); } }

		[DbField("LiczonaOd")]
		public PriceType PriceType { get; set; }

		[DbField("PrecyzjaCenyPrecyzja")]
		public int PricePrecission { get; set; }

		[DbField("PrecyzjaCenyWymuszaj")]
		public bool UseDefPricePrecission { get; set; }

		[DbField("Fiskalizowany")]
		public bool IsFiscal { get; set; }

		[DbField("KierunekMagazynu")]
		public LotDirection Direction { get; set; }

		[DbField("IloscKopii")]
		public int NumberOfCopies { get; set; }

		[DbField("UstawieniaWskazaniePartiiOpcje")]
		public LotChoose LotChoose { get; set; }

		#region IDocumentDef Members

		/// <summary>
		/// Description reads Name and IsActive always reads true; both setters drop the assigned
		/// value.
		/// </summary>
		public string Description { get { return Name; } set { } }
		public bool IsActive { get { return true; } set { } }

        private DbSet<Article> _articles;
        private DbSet<Contractor> _contractors;
        private DbSet<Store> _stores;

        /// <summary>
        /// LoadArticles returns null on failure, and the ?? check does not cache null, so a failed
        /// load is tried again on the next access; the error goes into a fresh Result that this
        /// property does not return.
        /// </summary>
        public DbSet<Article> Articles => _articles ?? (_articles = LoadArticles());

		public DbSet<Contractor> Contractors => _contractors ?? (_contractors = LoadContractors());
        /// <summary>
        /// Collects the StoreId of every store relation row for this definition and loads the
        /// stores whose Id is among them.
        /// </summary>
        public DbSet<Store> Stores => _stores ?? (_stores = DbObject<Store>.WhereIn<int>((Store s) => s.Id, DocumentDefStoreRel.Load(this).Select(dds => dds.StoreId)).Load());

		public DbSet<Contractor> LoadContractors(Result result = null)
		{
			// Errors are recorded in the given Result, or in a local one when none is passed, and
			// the method then returns null instead of throwing.
			if (result == null) { result = new Result(); }
			try
			{
				EnovaLoader.Load();
				using (var ses = EnovaLoader.CreateSession())
				{
					var cx = HandelModule.GetInstance(ses);
					HandelModule.DefDokHandlowegoTable t = cx.DefDokHandlowych;
					CRMModule module = CRMModule.GetInstance(ses);
					// Reads this definition's contractor filter condition and keeps only the ids
					// of the contractors it admits.
					DefDokHandlowego dd = t[Id];
					var inKh = from kh in ((IEnumerable)((LookupInfo.Item)(new LookupInfo.TableItem(module.Kontrahenci, dd.FiltrKontrahentaCondition))).DataSource).OfType<Kontrahent>()
						select kh.ID;
					return DbObject<Contractor>.WhereIn<int>((Contractor ct) => ct.Id, inKh).Load();
				}
			}
			catch (Exception ex)
			{
				result.AddError(ex);
				return null;
			}
		}

		public DbSet<Article> LoadArticles(Result result = null)
		{
			if (result == null) { result = new Result(); }
			try
			{
				EnovaLoader.Load();
				using (var ses = EnovaLoader.CreateSession())
				{
					var cx = HandelModule.GetInstance(ses);
					HandelModule.DefDokHandlowegoTable t = cx.DefDokHandlowych;
					TowaryModule module = TowaryModule.GetInstance(ses);
					DefDokHandlowego dd = t[Id];
					var inTw = from tw in ((IEnumerable)((LookupInfo.Item)(new LookupInfo.TableItem(module.Towary, dd.FiltrTowaruCondition))).DataSource).OfType<Towar>()
						select tw.ID;
					return DbObject<Article>.WhereIn<int>((Article ar) => ar.Id, inTw).Load();
				}
			}
			catch (Exception ex)
			{
				result.AddError(ex);
				return null;
			}
		}
        #endregion

        public DocumentDef()
        {
        }
    }
}
