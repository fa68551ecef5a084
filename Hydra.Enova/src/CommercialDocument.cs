/*
 * Extends a lined document with its payments, loaded on first access by matching the document id
 * and then kept, and exposes the document date as the sales date.
 */
using System;
using Hydra.Core;
using Worm;
using Soneta.Handel;

namespace Hydra.Enova
{
	public abstract class CommercialDocument<TDoc, TLine> : LinedDocument<TDoc, TLine>, ICommercialDocument
		where TDoc : LinedDocument<TDoc, TLine>, new()
		where TLine : DocumentLine<TDoc, TLine>, new()
    {
		private DbSet<Payment> _payments;
		public DbSet<Payment> Payments =>
			_payments ?? (_payments = Payment.Where(p => p.DocumentId == this.Id).Load());

		public DateTime SalesDate => Date;
	}
}
