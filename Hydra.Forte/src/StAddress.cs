using System;
using System.Linq.Expressions;
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Obsługuje tabele SSCommon.STPostOfficeAddresses.
	/// </summary>
	[DbTable("SSCommon.STPostOfficeAddresses")]
	public class StAddress : StGuidedObject<StAddress>, IAddress
	{
		#region FieldWrappers
		/// <summary>
		/// Pobiera lub ustawia guid właściciela adresu.
		/// </summary>
		[DbField]
		internal Guid ContactGuid { get; set; }

		/// <summary>
		/// Nazwa adresu.
		/// </summary>
		[DbField( "AddressName" )]
		public string Name { get; set; }

		/// <summary>
		/// Miejscowość.
		/// </summary>
		[DbField( "Place" )]
		public string Place { get; set; }

		/// <summary>
		/// Kod pocztowy.
		/// </summary>
		[DbField( "PostCode" )]
		public string PostCode { get; set; }

		/// <summary>
		/// Ulica.
		/// </summary>
		[DbField( "Street" )]
		public string Street { get; set; }

		/// <summary>
		/// Numer domu.
		/// </summary>
		[DbField( "HouseNo" )]
		public string HouseNo { get; set; }

		/// <summary>
		/// Numer mieszkania.
		/// </summary>
		[DbField( "ApartmentNo" )]
		public string ApartmentNo { get; set; }

		/// <summary>
		/// Nazwa kraju.
		/// </summary>
		[DbField ( "Country" )]
		public string Country { get; set; }
		#endregion

		private Contractor _contractor;
		/// <summary>
		/// Zwraca właściciela adresu.
		/// </summary>
		public Contractor Contractor { get { return _contractor ?? ( _contractor = DbObject<Contractor>.GetOrCreate( ( con ) => con.ContactGuid == this.ContactGuid ) ); } }

		#region Implementacja IFormattable
		/// <summary>
		/// Zamienia atrybut na zformatowany string.
		/// </summary>
		/// <param name="format">Format.</param>
		/// <returns>Stringowa reprezentacja atrybutu.</returns>
		public string ToString( string format )
		{
			return AddressFormatter.Format(this, format);
		}

		/// <summary>
		/// Zamienia atrybut na zformatowany string.
		/// </summary>
		/// <returns>Stringowa reprezentacja atrybutu.</returns>
		public override string ToString()
		{
			return AddressFormatter.Format(this, null);
		}

		/// <summary>
		/// Zamienia atrybut na zformatowany string.
		/// </summary>
		/// <param name="format">Format.</param>
		/// <param name="formatProvider">Dostarczyciel formatów.</param>
		/// <returns>Stringowa reprezentacja atrybutu.</returns>
		public string ToString( string format, IFormatProvider formatProvider )
		{
			return ToString(format);
		}

		#endregion
	}
}
