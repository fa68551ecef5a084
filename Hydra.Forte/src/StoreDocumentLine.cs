using Forte.Api;
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Represents line listed in 'mz' element. Annex line to the 'stop' document.
	/// </summary>
	[DbTable("HM.MZ")]
	public class StoreDocumentLine : DocumentLine<StoreDocument, StoreDocumentLine>, IDocumentLine
	{
		DbSet<LotRel> _lotRelations;

		public override CurrencyValue Vat { get { return CurrencyValue.Zero; } set { } }
		
		public override CurrencyValue Gross
		{
			get { return Net; }
		}

		protected override HmBase Base
		{
			get { return HmBase.StoreDocumentLine; }
		}

		IDocument IDocumentLine.Document { get { return Document; } }

		public DbSet<LotRel> LotRelations
		{
			get { return _lotRelations ?? (_lotRelations = LotRel.Load(this)); }
		}
	}
}
