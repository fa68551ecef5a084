/*
 * Maps the company record, with record id 1 as the default instance returned through ICompany.
 * Country resolves the nullable country id to a country object and returns that object's shortcut.
 * The string overloads delegate to AddressFormatter.
 */
using System;
using System.Linq.Expressions;
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
	[DbTable("HM.KH")]
	public class Company : HmObject<Company>, ICompany
	{
		[DbField("nazwisko")]
		public string VatRegNo { get; set; }
		[DbField("nazwa")]
		public string Name { get; set; }
		[DbField("miejscowosc")]
		public string Place { get; set; }
		[DbField("kodpocz")]
		public string PostCode { get; set; }
		[DbField("ulica")]
		public string Street { get; set; }
		[DbField("dom")]
		public string HouseNo { get; set; }
		[DbField("lokal")]
		public string ApartmentNo { get; set; }
		[DbField("idKraju", FieldFlags.AllowNull)]
		private int? CountryId { get; set; }

		private Country _country;

		public static Company Get()
		{
			return Get(1);
		}

		ICompany ICompany.Get()
		{
			return Get();
		}

		public string Country
		{
			get
			{
				if (_country == null)
				{
					// The country is loaded once per instance, and later reads reuse the cached
					// object and its shortcut.
					_country = Worm.DbObject<Country>.GetOrCreate(CountryId);
				}

				return _country.Shortcut;
			}
			set { }
		}

		public string ToString(string format)
		{
			return AddressFormatter.Format(this, format);
		}

		public override string ToString()
		{
			return AddressFormatter.Format(this);
		}

		public string ToString(string format, IFormatProvider formatProvider)
		{
			// The format provider is not passed on; only the format string reaches
			// AddressFormatter.
			return ToString(format);
		}
	}
}
