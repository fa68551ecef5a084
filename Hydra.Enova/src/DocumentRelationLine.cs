/*
 * Maps PozRelHandlowej, rows that link a line of a parent document to a line of a child document
 * under one relation, with the quantity both in its own unit and in the base unit. Relation is
 * fetched from RelationId on first read and kept in a field, so changing RelationId afterwards
 * does not reload it.
 */
using System;
using Worm;

namespace Hydra.Enova
{
    [DbTable("PozRelHandlowej", Flags = TableFlags.Versioning)]
    public sealed class DocumentRelationLine : EnovaObject<DocumentRelationLine>
    {
        [DbField("Relacja")]
        public int RelationId { get; set; }

        [DbField("NadrzednyDok")]
        public int ParentId { get; set; }

        [DbField("PodrzednyDok")]
        public int ChildId { get; set; }

        [DbField("NadrzednaIdent")]
        public int ParentLineNr { get; set; }

        [DbField("PodrzednaIdent")]
        public int ChildLineNr { get; set; }

        [DbField("IloscValue")]
        public double Quantity { get; set; }

        [DbField("IloscSymbol", 10)]
        public string Um { get; set; }

        [DbField("IloscMagazynuValue")]
        public double BaseUmQuantity { get; set; }

        [DbField("IloscMagazynuSymbol", 10)]
        public string BaseUm { get; set; }

        private DocumentRelation _documentRelation;

        public DocumentRelation Relation => _documentRelation ?? (_documentRelation = DbObject<DocumentRelation>.Get(RelationId));
    }
}
