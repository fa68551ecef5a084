/*
 * Maps sales employees from the Pracownicy table, storing the first name in Imie and binding the
 * inherited Name to the surname column Nazwisko.
 */
using Hydra.Core;
using Worm;

namespace Hydra.Enova
{
    /// <summary>
    /// Pracownik handlowy.
    /// </summary>
    [DbTable("Pracownicy")]
    public sealed class Employee : NamedEnovaObject<Employee>, IEmployee
    {
        /// <summary>
        /// Imię pracownika.
        /// </summary>
        [DbField("Imie")]
        public string FirstName { get; set; }

        /// <summary>
        /// Nazwisko.
        /// </summary>
        [DbField("Nazwisko")]
        public override string Name { get; set; }

        /// <summary>
        /// Joins first name and surname with one space, so "A" and "B" give "A B"; a null part
        /// becomes empty and leaves a stray space.
        /// </summary>
        public override string ToString()
        {
            return FirstName + " " + Name;
        }
    }
}
