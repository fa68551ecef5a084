/*
 * Maps EwidencjeSP as a named object whose shortcut is the Symbol column and which carries a type;
 * ToString returns that symbol.
 */
using System;
using Worm;

namespace Hydra.Enova
{
    [DbTable("EwidencjeSP", Flags = TableFlags.Versioning)]
    public sealed class PaymentEvidence : NamedEnovaObject<PaymentEvidence>
    {
        /// <summary>
        /// Symbol
        /// </summary>
        [DbField("Symbol")]
        public override string Shortcut { get; set; }

        /// <summary>
        /// Typ
        /// </summary>
        [DbField("Typ")]
        public PaymentEvidenceType Type { get; set; }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
