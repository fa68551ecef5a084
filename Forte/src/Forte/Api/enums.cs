/*
 * Declares three enums: numeric kind codes for documents and items, a resource kind, and
 * combinable message flags.
 */
using System;

namespace Forte.Api
{
    public enum HmBase
    {
        None                      = 0,
        SalesDocument             = 16,
        SalesDocumentLine         = 18,
        Store                     = 20,
        Article                   = 22,
        Payment                   = 32,
        PurchaseDocument          = 34,
        PurchaseDocumentLine      = 35,
        SalesOrderDocument        = 45,
        /// <summary>
        /// SalesOrder is another name for 45 and compares equal to SalesOrderDocument.
        /// </summary>
        SalesOrder                = SalesOrderDocument,
        SalesOrderDocumentLine    = 30,
        ForteSalesOrderLine       = SalesOrderDocumentLine,
        PurchaseOrderDocument     = 46,
        /// <summary>
        /// This shares 30 with SalesOrderDocumentLine, so the two values are indistinguishable at
        /// run time.
        /// </summary>
        PurchaseOrderDocumentLine = 30,
        StoreDocument             = 33,
        StoreDocumentLine         = 37
    }

    public enum ForteResKind
    {
        None    = 0,
        Quanity = 1,
        Lot     = 2
    }

    /// <summary>
    /// The values are powers of two so they can be combined: Error | Info gives 5.
    /// </summary>
    [Flags]
    public enum MessageType
    {
        Error   = 1,
        Warning = 2,
        Info    = 4
    }
}
