using Forte.Api;
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Represents "document kind" theoretically listed in 'row' element of 'table_control' structure. Actually affects each row of 'stop' element.
	/// </summary>
	[DbTable("HM.MG", Criterion = "typ=110")]
	public class StoreDocumentKind : HmObject<StoreDocumentKind>
	{
		#region DB FIELDS

		[DbField("nazwa", 100)]
		public string Name { get; set; }

		#endregion

		public DbSet<StoreDocument> Documents
		{
			get { return Where<StoreDocument>(order => order.KindId == Id).Load(); }
		}
	}
}
