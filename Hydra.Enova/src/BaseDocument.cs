/*
 * Maps read-only, preloaded DokHandlowe rows as documents whose lines are BaseDocumentLine.
 */
namespace Hydra.Enova
{
    using Worm;

    [DbTable("DokHandlowe", TableFlags.ReadOnly | TableFlags.Preload)]
    public sealed class BaseDocument : LinedDocument<BaseDocument, BaseDocumentLine>
    {
    }
}
