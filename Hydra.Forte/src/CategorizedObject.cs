using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Generic base class for comarch objects that have a category (e.g. kind) and belong to a catalog.
	/// </summary>
	public abstract class CategorizedObject<T> : HmObject<T>
		where T : CategorizedObject<T>, new()
	{
		[DbField("nazwa", int.MaxValue)]
		public virtual string Name { get; set; }

		[DbField("rodzaj")]
		public int KindId { get; set; }

		[DbField("katalog")]
		public int CatalogId { get; set; }

		[DbField("znacznik")]
		public short Marker { get; set; }
	}
}
