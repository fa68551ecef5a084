using Worm;
using Worm.Features;

namespace Hydra.Enova
{
	/// <summary>
	/// Объект Enova-и
	/// </summary>
	public interface IEnovaObject : IFeaturable
	{
		/// <summary>
		/// Имя объекта(артикула, контрагента, документа)
		/// </summary>
		string EnovaObjectName { get; }
	}
}
