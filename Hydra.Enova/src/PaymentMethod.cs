/*
 * Maps SposobyZaplaty, payment methods with a name and its accusative form, each limited to 30
 * characters.
 */
using System;
using Worm;

namespace Hydra.Enova
{
    [DbTable("SposobyZaplaty", Flags = TableFlags.Versioning)]
    public sealed class PaymentMethod : DbObject<PaymentMethod>
    {
        [DbField("Nazwa", 30)]
        public string Name { get; set; }

        /// <summary>
        /// Biernik.
        /// </summary>
        [DbField("Biernik", 30)]
        public string Accusative { get; set; }
        public static PaymentMethod Get(string name)
        {
            // The cache is checked with a case-insensitive name match first, then the database
            // with an exact match.
            return GetCached(pf => string.Equals(pf.Name, name, StringComparison.InvariantCultureIgnoreCase)) ?? Get(pf => pf.Name == name);
        }

        /// <summary>
        /// A missing name yields a new unsaved method with only Name set.
        /// </summary>
        public static PaymentMethod GetOrCreate(string name)
        {
            var method = Get(name);
            if (method == null)
            {
                method = new PaymentMethod { Name = name };
            }
            return method;
        }
    }
}
