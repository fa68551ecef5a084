using Forte.Api;
using Hydra.Core;
using System;
using System.Linq;
using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Represents document listed in 'stop' table. 'stop' is a wrapper for a number of tables, that list 'store documents'.
	/// </summary>
	[DbTable("HM.MG", Criterion = "typ=201")]
	public class StoreDocument : LinedDocument<StoreDocument, StoreDocumentLine>
	{
		DbSet<Lot> _lots;

		StoreDocumentKind _kind;
		StoreDocumentCatalog _catalog;

		#region DB FIELDS

		[DbField("datasp")]
		public DateTime OperationDate { get; set; }

		[DbField("przychod")]
		public double IncomeValue { get; set; }

		[DbField("rozchod")]
		public double OutcomeValue { get; set; }

		#endregion

		public override HmBase Base
		{
			get { return HmBase.StoreDocument; }
		}

		/// <summary>
		/// Definicja dokumentu wraz z charakterem dokumentu magazynowego.
		/// </summary>
		public new DocumentDef DocumentDef
		{
			get { return (DocumentDef)base.DocumentDef; }
		}

		public DbSet<Lot> Lots
		{
			get { return _lots ?? (_lots = Where<Lot>(lot => lot.DocumentId == Id).Load()); }

		}

		public StoreDocumentKind Kind
		{
			get { return _kind ?? (_kind = DbObject<StoreDocumentKind>.GetOrCreate(KindId)); }
		}

		public StoreDocumentCatalog Catalog
		{
			get { return _catalog ?? (_catalog = DbObject<StoreDocumentCatalog>.GetOrCreate(CatalogId)); }
		}

		/// <summary>
		/// Perform post issue deeds specific to this class here.
		/// </summary>
		/// <param name="creator"></param>
		/// <param name="doc"></param>
		/// <param name="result"></param>
		protected override void AfterIssue(DocumentCreator creator, Hydra.Core.ILinedDocument doc, Worm.Result result)
		{
			base.AfterIssue(creator, doc, result);

			// if the document is 'mm-' issue a mmp document as well, that will fill in all the 'mm+' all the 'mm-' has in LotRels
			if (DocumentDef.Character == DocCharacter.MMm)
				creator.IssueMmp(doc.Id);

			CreateRelations(creator, doc, result);
		}

		private void CreateRelations(DocumentCreator creator, ILinedDocument doc, Result result)
		{
			foreach (LooseLink link in Links)
			{

				switch (link.SecondBase)
				{
					case HmBase.StoreDocument:
						result += creator.CreateStoreRelation(doc.Id, link.SecondId);
						break;
					case HmBase.SalesOrder:
						result += creator.CreateOrderRelation(doc.Id, link.SecondId, true);
						break;
				}
			}

			var storeTransactions = Transaction.Associations.Where(t => t.OwnerBase == HmBase.SalesOrder);
			foreach (var association in storeTransactions)
				result += creator.CreateOrderRelation(doc.Id, association.OwnerId, false);


		}

		#region DOCUMENT CREATION

		protected override void CreateLineSection(DocumentCreator creator, StoreDocumentLine line)
		{
			base.CreateLineSection(creator, line);

			switch (DocumentDef.Character)
			{
				case DocCharacter.PW:
				case DocCharacter.PZ:
					creator.SetLineValue(line.NetValue, line.PriceValue);

					if (line.LotRelations.Any())
					{
						// PW and PZ documents are non-instantaneous, they can have only one lot related.
						creator.SetLineLot(line.LotRelations.First().Lot.Shortcut);
					}

					break;

				default:
					foreach (LotRel rel in line.LotRelations)
					{
						creator.CreateLotSection(rel.Lot.Shortcut, rel.Quantity);
					}
					break;
			}
		}

		protected override void CreateDocSection(DocumentCreator creator)
		{
			base.CreateDocSection(creator);

			// set the 'data sp' when necessary.
			switch (DocumentDef.Character)
			{
				case DocCharacter.PW:
				case DocCharacter.RW:
					creator.SetDocDates(Date, OperationDate);
					break;
			}

			// reserve lot when necessary
			switch (DocumentDef.Character)
			{
				case DocCharacter.RW:
				case DocCharacter.WZ:
					creator.SetDocLotReservation();
					break;
				case DocCharacter.MMm:
					if (Lines.Any(l => l.LotRelations.Any()))
						creator.SetDocLotReservation();
					break;
			}
		}

		protected override void CreateContractorSection(DocumentCreator creator)
		{
			string shortcut;

			switch (DocumentDef.Character)
			{
				case DocCharacter.MMm: shortcut = DbObject<Store>.Get(ContractorId).Shortcut; break;
				default: shortcut = Contractor.Shortcut; break;
			}

			creator.CreateContractorSection(shortcut);
		}

		#endregion
	}
}
