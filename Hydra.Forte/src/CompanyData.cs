using System;
using System.Linq.Expressions;
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Klasa obługująca tabele do przechowywania danych o firmie.
	/// </summary>
	[DbTable("SSCommon.STCompanyData")]
	public sealed class CompanyData : DbObject<CompanyData>
	{
		#region FieldWrappers
		/// <summary>
		/// Nazwa firmy.
		/// </summary>
		[DbField]
		public string Name {get;set;}

		/// <summary>
		/// Nazwa skrócona.
		/// </summary>
		[DbField("ShortName")]
		public string Shortcut {get;set;}

		/// <summary>
		/// PESEL.
		/// </summary>
		[DbField]
		public string Pesel {get;set;}

		/// <summary>
		/// REGON
		/// </summary>
		[DbField]
		public string Regon {get;set;}

		/// <summary>
		/// Numer NIP.
		/// </summary>
		[DbField( "NIP" )]
		public string VatRegNo {get;set;}

		/// <summary>
		/// Numer NIP podatnika działającego w Unii Europejskiej.
		/// </summary>
		[DbField( "NIP_UE" )]
		public string UeVatRegNo {get;set;}

		/// <summary>
		/// Data OD.
		/// </summary>
		[DbField]
		public DateTime BeginDate {get;set;}

		/// <summary>
		/// Data DO.
		/// </summary>
		[DbField]
		public DateTime EndDate {get;set;}

		/// <summary>
		/// Guid obiektu informacji bankowych.
		/// </summary>
		[DbField]
		public Guid BankingInfoGuid {get;set;}

		/// <summary>
		/// Guid obiektu kontaktu.
		/// </summary>
		[DbField]
		public Guid ContactGuid {get;set;}
		#endregion

		private StContact _contact;

		/// <summary>
		/// Obiekt powiązanego kontaktu.
		/// </summary>
		public StContact Contact { get { return _contact ?? ( _contact = DbObject<StContact>.Get( (c) => c.Guid == ContactGuid ) );} }

		/// <summary>
		/// Zwraca informacje o firmie
		/// </summary>
		/// <returns></returns>
		public static CompanyData Get()
		{
			var now = Factory.DbNow.Date;
			return Where( (cd) => cd.BeginDate <= now && cd.EndDate >= now).Get();
		}
	}
}
