/*
 * Finds the transactions linked to a given transaction through rows of a pairing table, where each
 * row holds a type and two transaction ids. GetAssociatedTransactions filters the rows by type and
 * by a match on either id. It then takes the opposite id from each row and loads those
 * transactions in one query. ToString renders a row as its type and id pair.
 */
namespace Hydra.Forte
{
    using System.Collections.Generic;
    using global::Forte.Api;
    using Worm;
    using System.Linq.Expressions;

    [DbTable("HM.PO", TableFlags.TempStorageFake | TableFlags.LocalStorage)]
    class Association : DbObject<Association>
    {
        [DbField("typ")]
        AssociationType _type;
        [DbField("id1")]
        int _trans1Id;
        [DbField("id2")]
        int _trans2Id;

        public static IEnumerable<Transaction> GetAssociatedTransactions(AssociationType type, Transaction transaction)
        {
            // AssociationType.Any skips the type filter, and both columns are tested because the
            // transaction may sit in either one.
            var associationsIns = Where(a => type == AssociationType.Any || a._type == type).Where(a => transaction.Id == a._trans1Id || transaction.Id == a._trans2Id).Load();

            var idsIn = new List<int>();

            foreach (var assoc in associationsIns)
            {
                // Picks the other end of the row: with id1 5, id2 9 and transaction 9, this adds
                // 5. A row pairing the transaction with itself adds its own id.
                idsIn.Add(transaction.Id == assoc._trans2Id ? assoc._trans1Id : assoc._trans2Id);
            }

            return Transaction.WhereIn(tr => tr.Id, idsIn).Load();
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}-{2}", _type, _trans1Id, _trans2Id);
        }
    }
}
