using Forte.Api;
using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Powiązanie dwóch obiektów HM (tabela HM.ZZ); rodzaj powiązania wyznacza kryterium klasy pochodnej.
	/// </summary>
	/// <typeparam name="T">Typ powiązania.</typeparam>
	public abstract class LinkBase<T> : DbObject<T> where T : LinkBase<T>, new()
	{
		#region DB FIELDS

		/// <summary>
		/// Id obiektu wiążącego.
		/// </summary>
		[DbField("id1")]
		public int FirstId { get; set; }

		/// <summary>
		/// Baza obiektu wiążącego.
		/// </summary>
		[DbField("baza1")]
		public HmBase FirstBase { get; set; }

		/// <summary>
		/// Id obiektu powiązanego.
		/// </summary>
		[DbField("id2")]
		public int SecondId { get; set; }

		/// <summary>
		/// Baza obiektu powiązanego.
		/// </summary>
		[DbField("baza2")]
		public HmBase SecondBase { get; set; }

		#endregion

		/// <summary>
		/// Pobiera powiązania obiektu o określonej bazie i identyfikatorze.
		/// </summary>
		/// <param name="hmBase">Baza obiektu.</param>
		/// <param name="id">Identyfikator obiektu.</param>
		public static DbSet<T> GetLinks(HmBase hmBase, int id)
		{
			return Where(link => link.FirstBase == hmBase && link.FirstId == id).Load();
		}
	}
}
