using System;
using System.Linq.Expressions;
using Hydra.Core;
using Worm;

namespace Hydra.Enova
{
    /// <summary>
    /// Settlement table.
    /// </summary>
    [DbTable("RozrachunkiIdx", TableFlags.ImmutableEnumData)]
    public sealed class Settlement : DbObject<Settlement>
    {
        /// <summary>
        /// Settlement direction.
        /// </summary>
        [DbField("Typ")]
        public SettlementType Type { get; set; }

        /// <summary>
        /// Settlent JOIN with settlement document table.
        /// </summary>
        [DbField("Dokument")]
        public int DocumentId { get; set; }

        /// <summary>
        /// Document type used in JOIN with settlement document table.
        /// </summary>
        [DbField("DokumentType")]
        public string DocumentType { get; set; }

        /// <summary>
        /// Settlement JOIN with settlent subject table.
        /// </summary>
        [DbField("Podmiot")]
        public int SubjectId { get; set; }

        /// <summary>
        /// Subject type used in JOIN with subject table.
        /// </summary>
        [DbField("PodmiotType")]
        public string SubjectType { get; set; }

        /// <summary>
        /// Document numer.
        /// </summary>
        [DbField("Numer")]
        public string Shortcut { get; set; }

        /// <summary>
        /// Document release date.
        /// </summary>
        [DbField("Data")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Settlement value.
        /// </summary>
        [DbField("KwotaValue")]
        public decimal Value { get; set; }

        /// <summary>
        /// Currency of settlement value.
        /// </summary>
        [DbField("KwotaSymbol")]
        public string Currency { get; set; }

        /// <summary>
        /// Cleared settlement value.
        /// </summary>
        [DbField("KwotaRozliczonaValue")]
        public decimal ClearedValue { get; set; }

        /// <summary>
        /// Currency of cleared settlement value.
        /// </summary>
        [DbField("KwotaRozliczonaSymbol")]
        public string ClearedCurrency { get; set; }

        /// <summary>
        /// Final settlement date.
        /// </summary>
        [DbField("Termin")]
        public DateTime Term { get; set; }

        public CurrencyValue CurrencyValue => new CurrencyValue(Value, Currency);
        public CurrencyValue ClearedCurrencyValue => new CurrencyValue(ClearedValue, ClearedCurrency);

        /// <summary>
        /// Loads settlements regarding contractor.
        /// </summary>
        public static DbSet<Settlement> Load(IContractor contractor)
        {
            return Where(settl => settl.SubjectType == "Kontrahenci" && settl.SubjectId == contractor.Id)
                .Load();
        }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
