/*
 * Maps an address row to an object whose contractor and country are each looked up once, on first
 * access, and then kept in private fields. All text forms of the address are built by
 * AddressFormatter from this object and a format string.
 */
using System;

using Hydra.Core;

using Worm;

namespace Hydra.Forte
{
    [DbTable("HM.AD", TableFlags.IncludeDepending)]
    public class Address : DbObject<Address>, IAddress
    {
        [DbField("idkh")] public int ContractorId;
        Contractor _contractor;
        Country _country;
        [DbField("nazwaAdr")] public string Name { get; set; }
        [DbField("miejscowosc")] public string Place { get; set; }
        [DbField("kodpocz")] public string PostCode { get; set; }
        [DbField("ulica")] public string Street { get; set; }
        [DbField("dom")] public string HouseNo { get; set; }
        [DbField("lokal")] public string ApartmentNo { get; set; }
        [DbField("idKraju", FieldFlags.Nullable)] int? CountryId { get; set; }

        /// <summary>
        /// The contractor is cached after the first read, so a later change to ContractorId does
        /// not change what this property returns.
        /// </summary>
        public IContractor Contractor { get { return _contractor ?? (_contractor = DbObject<Contractor>.GetOrCreate(ContractorId)); } }

        public string Country
        {
            get
            {
                // The country is looked up from the nullable country id only once, and the
                // property returns its shortcut, not the country object.
                if (_country == null)
                    _country = DbObject<Country>.GetOrCreate(CountryId);
                return _country.Shortcut;
            }
            set { }
        }

        public string ToString(string format)
        {
            return AddressFormatter.Format(this, format);
        }

        /// <summary>
        /// A null format leaves AddressFormatter to choose its default layout.
        /// </summary>
        public override string ToString()
        {
            return AddressFormatter.Format(this, null);
        }

        /// <summary>
        /// The format provider is not used, so output depends only on the format string.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return ToString(format);
        }
    }
}
