/*
 * Maps payment form rows and resolves the linked payment method and evidence from their ids on
 * first access. Lookup by name first searches the cache case-insensitively, then queries the
 * database for an exact match. GetOrCreate falls back to a new instance with only the name set.
 */
using System;
using System.Data.SqlClient;
using System.Xml.Serialization;
using Hydra.Core;
using Worm;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Handel;
using Soneta.Core;
using Soneta.Kasa;
using Soneta.Types;

namespace Hydra.Enova
{
    /// <summary>
    /// Payment form table.
    /// </summary>
    [DbTable("FormyPlatnosci", TableFlags.ImmutableEnumData)]
    public sealed class PaymentForm : DbObject<PaymentForm>
    {
        /// <summary>
        /// Type name.
        /// </summary>
        [DbField("Nazwa", 30)]
        public string Name { get; set; }

        /// <summary>
        /// Payment method.
        /// </summary>
        [DbField("SposobZaplaty")]
        public int PaymentMethodId { get; set; }

        /// <summary>
        /// Payment evidence.
        /// </summary>
        [DbField("EwidencjaSP")]
        public int PaymentEvidenceId { get; set; }

        /// <summary>
        /// Term days.
        /// </summary>
        [DbField("Termin")]
        public int TermDays { get; set; }

        private PaymentMethod _paymentMethod;
        /// <summary>
        /// Cached after the first read, so changing PaymentMethodId afterwards does not refresh it;
        /// the same holds for PaymentEvidence below.
        /// </summary>
        public PaymentMethod PaymentMethod => _paymentMethod ?? (_paymentMethod = PaymentMethod.GetOrCreate(PaymentMethodId));

        private PaymentEvidence _paymentEvidence;
        public PaymentEvidence PaymentEvidence => _paymentEvidence ?? (_paymentEvidence = PaymentEvidence.GetOrCreate(PaymentEvidenceId));

        public static PaymentForm Get(string name)
        {
            // A cached "Przelew" matches the name "PRZELEW". If nothing is cached, the database
            // query requires an exact match.
            return GetCached(pf => string.Equals(pf.Name, name, StringComparison.InvariantCultureIgnoreCase))
                ?? Get(pf => pf.Name == name);
        }

        /// <summary>
        /// A new instance has only Name set, and its other fields, such as TermDays = 0, keep their
        /// defaults. Nothing in this method saves it.
        /// </summary>
        public static PaymentForm GetOrCreate(string name)
        {
            PaymentForm payForm = Get(name);
            if (payForm == null)
            {
                payForm = new PaymentForm();
                payForm.Name = name;
            }
            return payForm;
        }
    }
}
