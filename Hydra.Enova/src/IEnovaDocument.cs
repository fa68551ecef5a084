using Worm;
using Hydra.Core;

namespace Hydra.Enova
{
	/// <summary>
	/// Document
	/// </summary>
	public interface IEnovaDocument
	{
		/// <summary>
		/// Связи документов(First)
		/// </summary>
		DbSet<DocumentRelation> ChildRelations { get; }
		/// <summary>
		/// Связи документов(Second)
		/// </summary>
		DbSet<DocumentRelation> ParentRelations { get; }
		/// <summary>
		/// Документ
		/// </summary>
		IDocumentDef DocumentDef { get; }
	}
}
