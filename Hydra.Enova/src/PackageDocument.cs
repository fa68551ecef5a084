/*
 * Maps preloaded, read-only DokHandlowe rows with Kategoria 110 to 114 as documents owning
 * PackageDocumentLine lines.
 */
namespace Hydra.Enova
{
    using Worm;

    [DbTable("DokHandlowe", "(Kategoria BETWEEN 110 AND 114)", TableFlags.ReadOnly | TableFlags.Preload)]
    public sealed class PackageDocument : LinedDocument<PackageDocument, PackageDocumentLine>
    {
    }
}
