/*
 * Transactions from HM.TR, each tied to an owning record by OwnerBase and OwnerId.
 * StoreDocument.CreateRelations reads Associations to find sales-order owners.
 */
using Forte.Api;
using System.Collections.Generic;
using System.Linq;
using Worm;

namespace Hydra.Forte
{
	[DbTable("HM.TR")]
	public class Transaction : HmObject<Transaction>
	{
		IEnumerable<Operation> _operations;
		DbSet<Transaction> _associations;

		#region DB FIELDS

		[DbField("owner_base")]
		public HmBase OwnerBase { get; set; }

		[DbField("owner_id")]
		public int OwnerId { get; set; }

		[DbField("id_kto", FieldFlags.CanBeNull)]
		public int? WhoId { get; set; }

		[DbField("id_komu", FieldFlags.CanBeNull)]
		public int? WhomId { get; set; }

		#endregion

		public IEnumerable<Operation> Operations
		{
			get { return _operations ?? (_operations = Operation.Load(this)); }
		}

		/// <summary>
		/// Loaded once per instance with AssociationType.Any; GetAssociated re-queries on every
		/// call without caching.
		/// </summary>
		public DbSet<Transaction> Associations
		{
			get
			{
				return _associations ??
					(_associations = new DbSet<Transaction>(Association.GetAssociatedTransactions(AssociationType.Any, this)));
			}
		}

		public IEnumerable<Transaction> GetAssociated(AssociationType associationType)
		{
			return Association.GetAssociatedTransactions(associationType, this);
		}

		internal static Transaction GetOrCreate(HmBase ownerBase, int ownerId)
		{
			// The enum values are compared as ints.
			return GetOrCreate(op => (int)op.OwnerBase == (int)ownerBase && op.OwnerId == ownerId);
		}
	}
}
