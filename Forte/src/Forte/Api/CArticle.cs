/*
 * Exposes an article's kod, nazwa and kodpaskowy fields from the wrapped instance.
 */
using Worm;

namespace Forte.Api
{
    [HmType("BTowar",HmBase.Article)]
    public class CArticle: CHmObject
    {
        public string Shortcut => _instance.kod;
        public string Name => _instance.nazwa;
        public string Barcode => _instance.kodpaskowy;
    }
}
