using System;
using System.Linq.Expressions;
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Licencja Forte
	/// </summary>
	[DbTable("SSCommon.STLicences")]
	public sealed class Licence : DbObject<Licence>
	{
		/// <summary>
		/// Numer licencji.
		/// </summary>
		[DbField("LicenceNumber")]
		public string Number { get; set; }

		/// <summary>
		/// Czy licencja jest widoczna dla użytkownika.
		/// </summary>
		[DbField]
		public bool Visible { get; set; }

		/// <summary>
		/// Aktywacja licencji.
		/// </summary>
		[DbField]
		public String ActivationCode { get; set; }
	}
}
