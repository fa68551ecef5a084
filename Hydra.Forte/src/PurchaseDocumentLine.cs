/*
 * Represents a line of a purchase document, mapped with a subtype filter. It is exposed through
 * IDocumentLine by forwarding Document, Price and Net to the inherited members. Net is the only
 * interface member that can be written.
 */
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
    using global::Forte.Api;
    [DbTable("HM.DP", "subtyp=202", TableFlags.TempStorageFake | TableFlags.LocalStorage)]
    public class PurchaseDocumentLine : CommercialDocumentLine<PurchaseDocument, PurchaseDocumentLine>, IDocumentLine
    {
        protected override HmBase Base { get { return HmBase.PurchaseDocument; } }

        IDocument IDocumentLine.Document { get { return Document; } }

        CurrencyValue IDocumentLine.Price { get { return Price; } }

        CurrencyValue IDocumentLine.Net
        {
            get { return Net; }
            set { Net = value; }
        }
    }
}
