/*
 * Maps OsobyKontrahenci rows, each joining one contact person to one contractor, with main and
 * obsolete flags. The two Load overloads fetch every row for a given person or a given contractor,
 * without filtering on IsObsolete. Each row loads its ContactPerson and Contractor by id on first
 * access and caches them.
 */
namespace Hydra.Enova
{
    #region Using Directives

    using System;
    using System.Linq.Expressions;

    using Hydra.Core;

    using Worm;

    #endregion

    [DbTable("OsobyKontrahenci", TableFlags.ReadOnly | TableFlags.Preload)]
    public sealed class PersonContractor : EnovaObject<PersonContractor>
    {
        #region Fields

        private ContactPerson _contactPerson;

        private Contractor _contractor;

        #endregion

        #region Public Properties

        [DbFieldAttribute("OsobaKontaktowa")]
        public int ContactPersonId { get; set; }

        [DbFieldAttribute("Kontrahent")]
        public int ContractorId { get; set; }

        [DbFieldAttribute("Glowny")]
        public bool IsMain { get; set; }

        [DbFieldAttribute("Nieaktualny")]
        public bool IsObsolete { get; set; }

        /// <summary>
        /// A null result is not cached, so reads repeat the lookup until a person is found.
        /// </summary>
        public ContactPerson ContactPerson
        {
            get
            {
                return this._contactPerson ?? (this._contactPerson = DbObject<ContactPerson>.Get(this.ContactPersonId));
            }
        }

        public Contractor Contractor
        {
            get
            {
                return this._contractor ?? (this._contractor = DbObject<Contractor>.Get(this.ContractorId));
            }
        }

        #endregion

        #region Public Methods and Operators

        public static DbSet<PersonContractor> Load(ContactPerson person)
        {
            Expression<Func<PersonContractor, bool>> exp = pc => pc.ContactPersonId == person.Id;

            return DbObject<PersonContractor>.Where(exp).Load();
        }

        public static DbSet<PersonContractor> Load(IContractor contractor)
        {
            Expression<Func<PersonContractor, bool>> exp = pc => pc.ContractorId == contractor.Id;

            return DbObject<PersonContractor>.Where(exp).Load();
        }

        #endregion

        /// <summary>
        /// Shows the linked contractor, so the first call loads it from the database.
        /// </summary>
        public override string ToString()
        {
            return this.Contractor.ToString();
        }
    }
}
