using Worm;

namespace Forte.Api
{
    /// <summary>
    /// Binds store documents to their host type name and base id.
    /// </summary>
    [HmType("BDokumentMg", HmBase.StoreDocument)]
    public sealed class CStoreDocument : CDocument
    {
        
    }
}
