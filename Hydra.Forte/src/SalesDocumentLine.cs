/*
 * Sales document line mapped with a subtype filter and exposed through IDocumentLine, whose
 * Document, Price and Net map onto the inherited members. Net can be set through the interface,
 * while Document and Price are read-only.
 */
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
    using global::Forte.Api;
    [DbTable("HM.DP", "subtyp=0", TableFlags.TempStorageFake | TableFlags.LocalStorage)]
    public class SalesDocumentLine : CommercialDocumentLine<SalesDocument, SalesDocumentLine>, IDocumentLine
    {
        protected override HmBase Base { get { return HmBase.SalesDocumentLine; } }

        IDocument IDocumentLine.Document { get { return Document; } }

        CurrencyValue IDocumentLine.Price { get { return Price; } }

        CurrencyValue IDocumentLine.Net
        {
            get { return Net; }
            set { Net = value; }
        }
    }
}
