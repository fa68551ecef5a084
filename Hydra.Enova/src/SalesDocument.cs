/*
 * Maps sales documents (categories 2 and 3) and their lines. It also exposes the sales corrections
 * linked to a document as its child relations.
 */
using System.Collections.Generic;
using System.Linq;
using Hydra.Core;
using Worm;
using Soneta.Handel;
using Soneta.Towary;
using Soneta.Business;
using Soneta.Core;

namespace Hydra.Enova
{
    /// <summary>
    /// Dokument sprzedaży.
    /// </summary>
    [DbTable("DokHandlowe", condition: "Kategoria=2 OR Kategoria=3")]
    public sealed class SalesDocument : CommercialDocument<SalesDocument, SalesDocumentLine>
    {
        /// <summary>
        /// Cache for Corrections; it is filled on first access and never refreshed.
        /// </summary>
        private IEnumerable<SalesDocument> _corrections;

        /// <summary>
        /// Collects child ids from this document's child relations, loads the documents with those
        /// ids and keeps only those of type SalesCorrection.
        /// </summary>
        public IEnumerable<SalesDocument> Corrections => _corrections ?? (_corrections = WhereIn(doc => doc.Id, DocumentRelation.GetChildRelations(this).Select(rel => rel.ChildId)).Where(doc => doc.DocumentType == Hydra.Enova.DocumentType.SalesCorrection).Load());
    }

    /// <summary>
    /// Pozycja dokumentu sprzedaży
    /// </summary>
    [DbTable("PozycjeDokHan")]
    public sealed class SalesDocumentLine : DocumentLine<SalesDocument, SalesDocumentLine>
    {
    }
}
