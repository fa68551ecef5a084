/*
 * Creates and seeds the ERP company database that the Hydra tests share, and writes single ERP
 * rows that have no object in the Hydra layer. Use builds the database on its first call, in the
 * order provider, connection, loader, seed, and on every call points Factory at it again. Seed
 * adds document definitions, a relation definition, two stores, a unit, an article and a
 * contractor through Soneta module tables inside one committed transaction. Insert writes one row
 * from column/value pairs through a parameterised command.
 */
using System;
using System.Linq;
using Hydra.Enova;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;
using Tests.Worm;
using Worm;
using Worm.Provider;

namespace Tests.Hydra
{
    /// <summary>
    /// The ERP's company database "hydra_enova" on MariaDB with the definitions, stores, articles and
    /// contractor the jobs need, all written through the Soneta stand-in as the ERP would hold them.
    /// </summary>
    internal static class Erp
    {
        /// <summary>
        /// The company name that every test credential uses.
        /// </summary>
        public const string Company = "Firma";
        /// <summary>
        /// Null until Use first runs, then kept for the whole process.
        /// </summary>
        private static DbProvider _provider;

        public static void Use()
        {
            // The database is created and seeded only on the first call; later calls only switch
            // the provider.
            if (_provider == null)
            {
                _provider = WormFixture.CreateDatabase("hydra_enova");
                // The provider is set first so that the loader and the seed write into
                // hydra_enova; Load follows SetConnection and precedes Seed, which opens a session
                // through EnovaLoader.
                Factory.ChangeProvider(_provider);
                EnovaLoader.SetConnection(Company, "Administrator", "");
                EnovaLoader.Load();
                Seed();
            }
            // Repeated on every call so that a provider switched by another test class in the same
            // collection is replaced before the test runs.
            Factory.ChangeProvider(_provider);
        }

        /// <summary>A row of the ERP's configuration that no job writes (currencies, rate tables ...).</summary>
        public static void Insert(string table, params object[] columnsAndValues)
        {
            // Uses _provider directly, so Use must have run first. The arguments alternate column
            // name and value, and an odd count throws when columnsAndValues[i + 1] is read.
            using (var connection = _provider.GetConnection())
            {
                connection.Open();
                var command = connection.Connection.CreateCommand();
                var names = new System.Collections.Generic.List<string>();
                for (int i = 0; i < columnsAndValues.Length; i += 2)
                {
                    names.Add((string)columnsAndValues[i]);
                    var p = command.CreateParameter();
                    // Each parameter is named after the index of its column name in the array:
                    // @p0, @p2, @p4 and so on.
                    p.ParameterName = "@p" + i;
                    // Guids are passed in their string form.
                    p.Value = columnsAndValues[i + 1] is Guid g ? g.ToString() : columnsAndValues[i + 1];
                    command.Parameters.Add(p);
                }
                // Select's index counts names, so i * 2 maps back to the parameter names:
                // ("Waluty", "Guid", g, "Symbol", "PLN") gives INSERT INTO Waluty (Guid,Symbol)
                // VALUES (@p0,@p2).
                command.CommandText = "INSERT INTO " + table + " (" + string.Join(",", names) + ") VALUES ("
                                      + string.Join(",", names.Select((n, i) => "@p" + (i * 2))) + ")";
                command.ExecuteNonQuery();
            }
        }

        internal static void Seed()
        {
            using (var session = EnovaLoader.CreateSession())
            {
                // Rows go into the transaction from Logout(true); Commit ends it, and only then
                // session.Save stores the session.
                using (var t = session.Logout(true))
                {
                    var handel = HandelModule.GetInstance(session);
                    var magazyny = MagazynyModule.GetInstance(session);
                    var towary = TowaryModule.GetInstance(session);
                    // Only PZ gets a numbering pattern, which the receipt test checks in the
                    // shortcut; Kategoria is what DocumentDef.Type later reads.
                    handel.DefDokHandlowych.AddRow(new DefDokHandlowego { Symbol = "PZ", Nazwa = "Przyjęcie", Kategoria = 101, KierunekMagazynu = KierunekMagazynu.Przychodowy, NumeracjaWzor = "{Symbol}/{Numer}/{Rok}" });
                    handel.DefDokHandlowych.AddRow(new DefDokHandlowego { Symbol = "WZ", Nazwa = "Wydanie", Kategoria = 102, KierunekMagazynu = KierunekMagazynu.Rozchodowy });
                    handel.DefDokHandlowych.AddRow(new DefDokHandlowego { Symbol = "MM", Nazwa = "Przesunięcie", Kategoria = 106, KierunekMagazynu = KierunekMagazynu.Rozchodowy });
                    handel.DefDokHandlowych.AddRow(new DefDokHandlowego { Symbol = "ZD", Nazwa = "Zamówienie", Kategoria = 303 });
                    handel.DefRelHandlowych.AddRow(new DefRelacjiHandlowej { Typ = 2 });
                    magazyny.Magazyny.AddRow(new Magazyn { Symbol = "MG", Nazwa = "Magazyn główny" });
                    magazyny.Magazyny.AddRow(new Magazyn { Symbol = "PR", Nazwa = "Produkcja" });
                    // The unit is added before the article so that it can serve as the article's
                    // Jednostka.
                    var szt = new Jednostka { Kod = "szt" };
                    towary.Jednostki.AddRow(szt);
                    towary.Towary.AddRow(new Towar { Kod = "FARBA", Nazwa = "Farba proszkowa", Jednostka = szt, Typ = TypTowaru.Towar });
                    CRMModule.GetInstance(session).Kontrahenci.AddRow(new Kontrahent { Kod = "ACME", Nazwa = "Acme sp. z o.o.", NIP = "7770001122" });
                    t.Commit();
                }
                session.Save();
            }
        }
    }
}
