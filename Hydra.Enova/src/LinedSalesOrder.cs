/*
 * Maps sales orders (category 302) and their lines, and adds a computed Cleared status. The status
 * comes from a correlated subquery over the document's relations. That subquery's text is built
 * once per provider in the static constructor.
 */
using System;
using Hydra.Core;
using Worm;

namespace Hydra.Enova
{
    /// <summary>
    /// Zamówienie sprzedaży.
    /// </summary>
    [DbTable("DokHandlowe", condition: "Kategoria=302")]
    public class  SalesOrderDocument : LinedDocument<SalesOrderDocument, SalesOrderDocumentLine>, ISalesOrderDocument
    {
        /// <summary>
        /// Runs before the first use of the type, so the Cleared field definition already carries
        /// its SQL before any query is built.
        /// </summary>
        static SalesOrderDocument()
        {
            // Fills each {0} with the provider's null-replacement function name.
            var selectText = string.Format(ClearedSelect, Provider.IsNullFunction);
            // On MySQL a conversion function is registered first and the expression is wrapped in
            // BigToInt.
            if (Provider.GetType().Name == "MySqlProvider")
                MySqlExtensions.CreateConvertFunction(Provider);
            ((TableAdapter)Adapter).GetFieldDefByClrName("Cleared").SelectText = Provider.GetType().Name == "MySqlProvider" ? $"BigToInt({selectText})" : selectText;
        }
        [DbField]
        public RelationIssue Cleared { get; set; }

        /// <summary>
        /// Only these three settlement states count as cleared.
        /// </summary>
        public bool IsCleared => Cleared == RelationIssue.Full || Cleared == RelationIssue.FullInParts || Cleared == RelationIssue.RestCanceled;

        /// <summary>
        /// Falls back to the contractor's default address when there is no location or it has no
        /// address.
        /// </summary>
        public IAddress ConsigneeAddress => Location?.Address ?? ContractorAddress;

        public DateTime SalesDate => Date;

        /// <summary>
        /// Takes the highest Rozliczenie among relations where this document is the parent; no
        /// relations, 0 or 1 all give 0. For example, relations with 0 and 2 give 2.
        /// </summary>
        private const string ClearedSelect = "(SELECT CASE WHEN {0}(MAX(R.Rozliczenie), 0) = 0 or {0}(MAX(R.Rozliczenie), 0) = 1 THEN 0 ELSE {0}(MAX(R.Rozliczenie), 0) END FROM RelacjeHandlowe R WHERE R.Nadrzedny = DokHandlowe.ID)";
    }

    /// <summary>
    /// Pozycja dokumentu zamówienia sprzedaży.
    /// </summary>
    [DbTable("PozycjeDokHan")]
    public sealed class SalesOrderDocumentLine : DocumentLine<SalesOrderDocument, SalesOrderDocumentLine>
    {
    }
}
