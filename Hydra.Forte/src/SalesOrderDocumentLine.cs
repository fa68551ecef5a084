/*
 * Maps sales order lines stored in HM.ZP with subtyp=1 and serves their document, price and net
 * through IDocumentLine by forwarding to the inherited members.
 */
using Hydra.Core;
using System;
using Worm;
using Forte.Api;

namespace Hydra.Forte
{
    [DbTable("HM.ZP", "subtyp=1", Flags = TableFlags.UseAutomaticCache | TableFlags.DisableSecurity)]
    public class SalesOrderDocumentLine : CommercialDocumentLine<SalesOrderDocument, SalesOrderDocumentLine>, IDocumentLine
    {
        protected override HmBase Base { get { return HmBase.ForteSalesOrderLine; } }

        IDocument IDocumentLine.Document { get { return Document; } }
        CurrencyValue IDocumentLine.Price { get { return Price; } }
        /// <summary>
        /// Setting Net through the interface writes straight to the line's own Net value.
        /// </summary>
        CurrencyValue IDocumentLine.Net { get { return this.Net; } set { this.Net = value; } }
    }
}
