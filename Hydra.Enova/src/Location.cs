/*
 * Represents a contractor's location read from Lokalizacje and exposes its postal address through
 * IAddress. Contractor and Address are loaded on first access and cached. The Address is the row
 * whose OwnerId is this location's Id and whose OwnerType is "Lokalizacje". The IAddress
 * properties read through that Address and return null when none exists. They write straight into
 * it. Formatting goes through AddressFormatter.
 */
namespace Hydra.Enova
{
    #region Using Directives

    using System;
    using System.Linq.Expressions;

    using Hydra.Core;

    using Worm;

    #endregion

    [DbTable("Lokalizacje", TableFlags.ReadOnly | TableFlags.Preload)]
    public sealed class Location : NamedEnovaObject<Location>, IAddress, IFormattable
    {
        #region Fields

        private Contractor _contractor;

        private Address _address;

        #endregion

        #region Public Properties

        [DbFieldAttribute("Kontrahent")]
        public int ContractorId { get; set; }

        [DbFieldAttribute("KontrahentType")]
        public string ContractorType { get; set; }

        [DbFieldAttribute("Uwagi")]
        public string Note { get; set; }

        [DbFieldAttribute("Aktywna")]
        public bool IsActive { get; set; }

        [DbFieldAttribute("Domyslna")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Loaded by ContractorId on first read and cached afterwards.
        /// </summary>
        public Contractor Contractor => this._contractor ?? (this._contractor = DbObject<Contractor>.Get(this.ContractorId));

        public Address Address
        {
            get
            {
                // A null result is not cached, so each read repeats the lookup until an Address
                // row is found.
                return this._address ?? (this._address = DbObject<Address>.Get(add => add.OwnerId == this.Id && add.OwnerType == "Lokalizacje"));
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns the contractor's locations, matching its Id only on rows whose ContractorType is
        /// "Kontrahenci".
        /// </summary>
        public static DbSet<Location> Load(IContractor contractor)
        {
            Expression<Func<Location, bool>> exp = l => l.ContractorId == contractor.Id && l.ContractorType == "Kontrahenci";

            return DbObject<Location>.Where(exp).Load();
        }

        #endregion

        #region Interface Members

        public string Country
        {
            get
            {
                // Yields null when no Address row matches; the setters write into the loaded
                // Address object.
                return this.Address?.Country;
            }

            set
            {
                this.Address.Country = value;
            }
        }

        public string PostCode
        {
            get
            {
                return this.Address?.PostCode;
            }

            set
            {
                this.Address.PostCode = value;
            }
        }

        public string Place
        {
            get
            {
                return this.Address?.Place;
            }

            set
            {
                this.Address.Place = value;
            }
        }

        public string Street
        {
            get
            {
                return this.Address?.Street;
            }

            set
            {
                this.Address.Street = value;
            }
        }

        public string HouseNo
        {
            get
            {
                return this.Address?.HouseNo;
            }

            set
            {
                this.Address.HouseNo = value;
            }
        }

        public string ApartmentNo
        {
            get
            {
                return this.Address?.ApartmentNo;
            }

            set
            {
                this.Address.ApartmentNo = value;
            }
        }

        /// <summary>
        /// Renders the address fields through AddressFormatter using the given format.
        /// </summary>
        public string ToString(string format)
        {
            return AddressFormatter.Format(this, format);
        }

        #endregion

        /// <summary>
        /// IFormattable entry point; the provider is ignored and only the format string is passed
        /// on.
        /// </summary>
        public string ToString(string format, IFormatProvider provider)
        {
            return this.ToString(format);
        }
    }
}
