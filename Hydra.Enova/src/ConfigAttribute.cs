/*
 * Reads named configuration values stored as text in CfgAttributes and converts them to the
 * requested type.
 */
using System;
using Worm;

namespace Hydra.Enova
{
    [DbTable("CfgAttributes", Flags = TableFlags.Versioning)]
    public class ConfigAttribute : DbObject<ConfigAttribute>
    {
        [DbField("Node")]
        public int Node { get; set; }

        [DbField("Name")]
        public string Name { get; set; }

        [DbField("StrValue")]
        public string ValueText { get; set; }

        public static TVal GetValue<TVal>(string name, TVal defaultValue = default)
        {
            // The cache is searched with a case-insensitive name match first, and only on a miss
            // does the database lookup by exact name run.
            var atr = GetCached(a => string.Equals(a.Name, name, StringComparison.InvariantCultureIgnoreCase)) ?? Get(cfg => cfg.Name == name);

            if (atr != null)
            {
                // Any conversion failure falls back to defaultValue, so GetValue<int>("x", 5) on a
                // stored "abc" yields 5, the same as a missing attribute.
                try
                {
                    return TypeHelper.ChangeType<TVal>(atr.ValueText);
                }
                catch { }
            }
            return defaultValue;
        }
    }
}
