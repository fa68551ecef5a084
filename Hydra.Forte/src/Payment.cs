/*
 * Maps payment rows, restricted by the table filter on three flag columns, to objects. The amount
 * and the cleared amount share one Currency field, so setting either CurrencyValue changes the
 * currency of both. The linked sales document is loaded lazily and cached. Load picks a
 * contractor's payments by subject id, subject type 0 and payment type 0 or 2.
 */
using Hydra.Core;

using Worm;

namespace Hydra.Forte
{
    [DbTable("HM.PN", "bufor=0 AND anulowany=0 AND aktywny=1", TableFlags.IncludeDepending)]
    public class Payment : DbObject<Payment>, IPayment
    {
        SalesDocument _document;
        [DbField("typ")] public short Type { get; set; }
        [DbField("subtyp")] public short Subtype { get; set; }
        [DbField("kod")] public string Shortcut { get; set; }
        [DbField("khid")] public int SubjectId { get; set; }
        [DbField("typkh")] public short SubjectType { get; set; }
        [DbField("dkid")] public int DocumentId { get; set; }
        [DbField("typdk")] public string DocumentType { get; set; }
        [DbField("rejestr")] public int EvidenceId { get; set; }
        [DbField("data")] public System.DateTime Date { get; set; }
        [DbField("termin")] public System.DateTime Term { get; set; }
        [DbField("kwota")] public double Value { get; set; }
        [DbField("kwotarozl")] public double ClearedValue { get; set; }
        [DbField("waluta")] public string Currency { get; set; }

        public CurrencyValue CurrencyValue
        {
            get { return new CurrencyValue(Value, Currency); }
            set
            {
                Currency = value.Currency.Name;
                Value = (double) value.Value;
            }
        }

        /// <summary>
        /// Writing this also overwrites the currency of Value.
        /// </summary>
        public CurrencyValue ClearedCurrencyValue
        {
            get { return new CurrencyValue(ClearedValue, Currency); }
            set
            {
                Currency = value.Currency.Name;
                ClearedValue = (double) value.Value;
            }
        }

        /// <summary>
        /// Setting null caches null and stores ZeroId. A later read then loads
        /// SalesDocument.Get(ZeroId), because a null cache triggers a lookup.
        /// </summary>
        public SalesDocument Document { get { return _document ?? (_document = SalesDocument.Get(DocumentId)); } set { DocumentId = (_document = value)?.Id ?? ZeroId; } }

        public static DbSet<Payment> Load(IContractor contractor)
        {
            // The contractor must be non-null, because its Id is read in the filter.
            return Where(p => p.SubjectId == contractor.Id && p.SubjectType == 0 && (p.Type == 0 || p.Type == 2)).Load();
        }
    }
}
