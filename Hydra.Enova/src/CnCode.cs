using System;
using Hydra.Core;
using Worm;

namespace Hydra.Enova
{
    [DbTable("KodyCN", Flags = TableFlags.AllowKey)]
    public class CnCode : EnovaObject<CnCode>
    {
        private UnitOfMeasure _additionalUm;

        /// <summary>
        /// Skrót kodu CN
        /// </summary>
        [DbField("Kod")]
        public string Shortcut { get; set; }

        /// <summary>
        /// Opis kodu CN
        /// </summary>
        [DbField("Opis")]
        public string Description { get; set; }

        /// <summary>
        /// Identyfikator jednostki uzupełniającej
        /// </summary>
        [DbField("JednostkaUzupelniajaca", FieldFlags.NullValue | FieldFlags.Relation)]
        public int? AdditionalUmId { get; set; }

        /// <summary>
        /// Jednostka uzupełniająca
        /// </summary>
        public UnitOfMeasure AdditionalUm => _additionalUm ?? (_additionalUm = Get<UnitOfMeasure>(AdditionalUmId));
    }
}
