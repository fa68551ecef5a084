/*
 * Maps read-only, preloaded PozycjeDokHan rows as lines that belong to BaseDocument.
 */
namespace Hydra.Enova
{
    using Worm;

    [DbTable("PozycjeDokHan", TableFlags.ReadOnly | TableFlags.Preload)]
    public sealed class BaseDocumentLine : DocumentLine<BaseDocument, BaseDocumentLine>
    {
    }
}
