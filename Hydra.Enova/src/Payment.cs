/*
 * Maps the Platnosci table to a payment tied to a subject, a source document, an evidence record
 * and a payment method, with an amount, a cleared amount and one shared currency symbol. The
 * CurrencyValue properties wrap the decimal columns together with that symbol, and related objects
 * load lazily into fields. Constructors set the method, amount, term and evidence, and the Load
 * overloads fetch the payments of one trade document or one contractor.
 */
using System;
using Soneta.Business.Db;
using Worm;

namespace Hydra.Enova
{
    [DbTable("Platnosci", Flags = TableFlags.Versioning)]
    public sealed class Payment : DbObject<Payment>, Core.IPayment
    {
        [DbField("NumerDokumentu")]
        public string Shortcut { get; set; }

        [DbField("Podmiot")]
        public int SubjectId { get; set; }

        [DbField("PodmiotType")]
        public string SubjectType { get; set; }

        [DbField("Dokument")]
        public int DocumentId { get; set; }

        [DbField("DokumentType")]
        public string DocumentType { get; set; }

        [DbField("EwidencjaSP")]
        public int EvidenceId { get; set; }

        [DbField("SposobZaplaty")]
        public int MethodId { get; set; }

        [DbField("DataDokumentu")]
        public DateTime Date { get; set; }

        [DbField("Termin")]
        public DateTime Term { get; set; }

        [DbField("KwotaValue")]
        public decimal Value { get; set; }

        [DbField("KwotaRozliczonaValue")]
        public decimal ClearedValue { get; set; }

        [DbField("KwotaSymbol")]
        public string Currency { get; set; }

        /// <summary>
        /// Not mapped to a column; only the constructor taking a PaymentForm sets it.
        /// </summary>
        public PaymentForm Form { get; set; }

        public Payment()
        {
        }

        /// <summary>
        /// Both setters write the same Currency column. With Value 100 and Currency PLN, assigning
        /// a cleared value of 50 EUR makes CurrencyValue read 100 EUR.
        /// </summary>
        public Core.CurrencyValue CurrencyValue
        {
            get => new Core.CurrencyValue(Value, Currency);
            set
            {
                Currency = value.Currency.Name;
                Value = value.Value;
            }
        }

        public Core.CurrencyValue ClearedCurrencyValue
        {
            get => new Core.CurrencyValue(ClearedValue, Currency);
            set
            {
                Currency = value.Currency.Name;
                ClearedValue = value.Value;
            }
        }

        private PaymentEvidence _evidence;

        public PaymentEvidence Evidence
        {
            get => _evidence ?? (_evidence = DbObject<PaymentEvidence>.Get(EvidenceId));
            set
            {
                _evidence = value;
                // A null evidence stores ZeroId, since EvidenceId is a plain int.
                EvidenceId = _evidence?.Id ?? ZeroId;
            }
        }

        private PaymentMethod _method;

        public PaymentMethod Method
        {
            // Unlike Evidence and Document, this lookup goes through GetOrCreate.
            get => _method ?? (_method = DbObject<PaymentMethod>.GetOrCreate(MethodId));
            set
            {
                // value must not be null, because its Id is read before the field is set.
                MethodId = value.Id;
                _method = value;
            }
        }

        private BaseDocument _document;

        public BaseDocument Document => _document ?? (_document = DbObject<BaseDocument>.Get(DocumentId));

        /// <summary>
        /// Defaults the term to today's date.
        /// </summary>
        public Payment(PaymentMethod paymentMethod, Core.CurrencyValue currencyValue, PaymentEvidence evidence = null) : this(paymentMethod, currencyValue, DateTime.Today, evidence)
        {
        }

        public Payment(PaymentMethod paymentMethod, Core.CurrencyValue currencyValue, DateTime term, PaymentEvidence evidence = null)
        {
            // Method is assigned through its property so that MethodId is filled in.
            Method = paymentMethod;
            CurrencyValue = currencyValue;
            Term = term;
            Evidence = evidence;
        }

        /// <summary>
        /// Delegates using the form's payment method, then also keeps the form itself in Form.
        /// </summary>
        public Payment(PaymentForm paymentForm, Core.CurrencyValue currencyValue, DateTime term, PaymentEvidence evidence = null) : this(paymentForm.PaymentMethod, currencyValue, term, evidence)
        {
            Form = paymentForm;
        }

        public static DbSet<Payment> Load(Core.IDocument document)
        {
            // Only rows whose DocumentType is DokHandlowe match, so payments of other document
            // tables that share the same id are excluded.
            return Where(p => p.DocumentType == "DokHandlowe" && p.DocumentId == document.Id).Load();
        }

        public static DbSet<Payment> Load(Core.IContractor contractor)
        {
            // Likewise limited to SubjectType Kontrahenci, so other subject kinds with the same id
            // are left out.
            return Where(p => p.SubjectId == contractor.Id && p.SubjectType == "Kontrahenci").Load();
        }
    }
}
