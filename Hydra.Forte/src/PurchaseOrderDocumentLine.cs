/*
 * Order line stored in the order lines table with a subtype filter. Its IDocumentLine members
 * forward to the inherited Document, Price and Net, and only Net can be set through the interface.
 */
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
    using global::Forte.Api;
    [DbTable("HM.ZP", "subtyp=203", TableFlags.TempStorageFake | TableFlags.LocalStorage)]
    public class PurchaseOrderDocumentLine : CommercialDocumentLine<PurchaseOrderDocument, PurchaseOrderDocumentLine>, IDocumentLine
    {
        protected override HmBase Base { get { return HmBase.PurchaseOrderDocumentLine; } }

        IDocument IDocumentLine.Document { get { return Document; } }

        CurrencyValue IDocumentLine.Price { get { return Price; } }

        CurrencyValue IDocumentLine.Net
        {
            get { return Net; }
            set { Net = value; }
        }
    }
}
