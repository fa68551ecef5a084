/*
 * Maps an operation row owned by an object, named by base kind and owner id, and tied to one
 * article and one transaction by id. It carries quantity and value together with their cleared
 * parts, a cleared flag and a clearing date. Article and Transaction are resolved lazily by id and
 * then kept. Load lists the operations of a transaction, and GetOrCreate finds one by its owner.
 */
namespace Hydra.Forte
{
    using System;
    using System.Collections.Generic;
    using global::Forte.Api;
    using System.Linq.Expressions;
    using Worm;

    [DbTable("HM.OP", TableFlags.TempStorageFake | TableFlags.LocalStorage)]
    public class Operation : HmObject<Operation>
    {
        [DbField("owner_base")]
        HmBase _ownerBase;

        [DbField("owner_id")]
        int _ownerId;

        [DbField("id_co")]
        int _articleId;

        [DbField("id_transakcji")]
        int _transactionId;
        /// <summary>
        /// Caches for the two lookups below; these are not mapped to columns.
        /// </summary>
        Article _article;
        Transaction _transaction;

        /// <summary>
        /// Stored as a short rather than a bool.
        /// </summary>
        [DbField("ok")]
        public short IsCleared { get; set; }

        [DbField("datarozl")]
        public DateTime ClearedDate { get; set; }

        [DbField("ilosc")]
        public Double Quantity { get; set; }

        [DbField("ilosc_rozl")]
        public Double ClearedQuantity { get; set; }

        [DbField("wartosc")]
        public Double Value { get; set; }

        [DbField("wartosc_rozl")]
        public Double ClearedValue { get; set; }

        public Article Article
        {
            // Resolved from _articleId on first read, so a later change of the id is not
            // reflected.
            get { return _article ?? (_article = DbObject<Article>.GetOrCreate(_articleId)); }
        }

        internal static Operation GetOrCreate(HmBase ownerBase, Int32 ownerId)
        {
            // The enum is cast to int on both sides so the comparison runs on the numeric column,
            // and the explicit Expression cast picks the expression overload.
            return DbObject<Operation>.GetOrCreate((Expression<Func<Operation, bool>>)(op => (int)op._ownerBase == (int)ownerBase && op._ownerId == ownerId));
        }

        internal Transaction Transaction
        {
            get { return _transaction ?? (_transaction = DbObject<Transaction>.GetOrCreate(_transactionId)); }
        }

        internal static IEnumerable<Operation> Load(Transaction transaction)
        {
            // Matches only on the transaction's Id, which is read at call time.
            return DbObject<Operation>.Where(op => op._transactionId == transaction.Id).Load();
        }
    }
}
