using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Rodzaj elementu (STElementKind).
	/// </summary>
	[DbTable("SSCommon.STElementKinds"), DbCustomQuery(QueryType.Select, "SELECT {0} ElementKindId AS Id, ElementKindId, Guid, Shortcut, [Name], [Owner] FROM SSCommon.STElementKinds {1}")]
	public sealed class StElementKind : StObject<StElementKind>
	{
		/// <summary>
		/// Nazwa rodzaju sluzącego do odczytu towaru.
		/// </summary>
		private const string ArticleKindName = "Towary";

		/// <summary>
		/// Właściwa rodzaju elementu.
		/// </summary>
		private static StElementKind _articleElementKind;

		/// <summary>
		/// Pobiera lub ustawia właściwy identyfikator rodzaju elementu.
		/// </summary>
		[DbField(FieldFlags.PrimaryKey)]
		public int ElementKindId { get; set; }

		/// <summary>
		/// Pobiera lub ustawia zastępczy identyfikator rodzaju elementu.
		/// </summary>
		[DbField]
		public override int Id { get; set; }

		/// <summary>
		/// Pobiera lub ustawia rodzaj właściciela.
		/// </summary>
		[DbField]
		public string Owner { get; set; }

		/// <summary>
		/// Nazwa rodzaj elementu słownika działań.
		/// </summary>
		[DbField]
		public string Name { get; set; }

		/// <summary>
		/// Pobiera właściwa rodzaju elementu Towary.
		/// </summary>
		public static StElementKind ArticleElementKind =>
			_articleElementKind ?? (_articleElementKind = Get(elemKind => elemKind.Name == ArticleKindName));
	}
}
