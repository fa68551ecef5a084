/*
 * Maps currency rows and resolves the Pln and Eur entries by fixed Guid, keeping each in a static
 * field after the first lookup so later reads skip the query.
 */
using System;
using Soneta.Types;
using Worm;

namespace Hydra.Enova
{
    /// <summary>
    /// Currency definition.
    /// </summary>
    [DbTable("Waluty", TableFlags.ImmutableEnumData)]
    public sealed class CurrencyDef : NamedEnovaObject<CurrencyDef>
    {
        private static readonly Guid PlnGuid = new Guid("00000000-0004-0001-0001-000000000000");
        private static readonly Guid EurGuid = new Guid("00000000-0004-0001-0002-000000000000");

        private static CurrencyDef _plnCurrency;
        private static CurrencyDef _eurCurrency;

        [DbField("Symbol")]
        public override string Shortcut { get; set; }

        /// <summary>
        /// If the lookup returns null, the field stays null and every later access queries again.
        /// </summary>
        public static CurrencyDef Pln => _plnCurrency ?? (_plnCurrency = Get(cd => cd.Guid == PlnGuid));

        public static CurrencyDef Eur => _eurCurrency ?? (_eurCurrency = Get(cd => cd.Guid == EurGuid));

        /// <summary>
        /// Compares symbols rather than identity, so any row whose Shortcut equals that of Pln
        /// counts as Pln; the first call also triggers the Pln lookup.
        /// </summary>
        public bool IsPln => Shortcut == Pln.Shortcut;
    }
}
