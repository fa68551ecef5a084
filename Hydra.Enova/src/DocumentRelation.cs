/*
 * Maps a relation row linking a parent and a child document under a relation definition, with the
 * per-line links kept as DocumentRelationLine rows found by RelationId. Create builds an unsaved
 * relation from two documents, and AddLine appends a line carrying the relation's ids plus the
 * parent line number.
 */
using System;
using System.Linq.Expressions;
using Soneta.Business;
using Hydra.Core;
using Worm;

namespace Hydra.Enova
{
    [DbTable("RelacjeHandlowe", true)]
    public sealed class DocumentRelation : EnovaObject<DocumentRelation>
    {   		
        #region Properties
        [DbField("Nadrzedny")]
        public int ParentId { get; set; }

        private BaseDocument _parentDocument;
        /// <summary>
        /// Loaded from ParentId on first access and cached; a later change to ParentId is not
        /// reflected here.
        /// </summary>
        [DbForeignKey("Nadrzedny")]
        public BaseDocument ParentDocument { get => _parentDocument ?? (_parentDocument = DbObject<BaseDocument>.Get(ParentId)); }

        [DbField("Podrzedny")]
        public int ChildId { get; set; }

        private BaseDocument _childDocument;
        [DbForeignKey("Podrzedny")]
        public BaseDocument ChildDocument { get => _childDocument ?? (_childDocument = DbObject<BaseDocument>.Get(ChildId)); }

        [DbField("Typ")]
        public RelationType Type { get; set; }

        [DbField("Definicja")]
        public int DefinitionId { get; set; }

        private RelationDef _relationDef;
        /// <summary>
        /// Setting the definition also sets DefinitionId, to ZeroId for null.
        /// </summary>
        [DbForeignKey("Definicja")]
        public RelationDef RelationDef { get => _relationDef ?? (_relationDef = DbObject<RelationDef>.Get(DefinitionId)); set { _relationDef = value; DefinitionId = value?.Id ?? DbObject.ZeroId; } }

        [DbField("Rozliczenie")]
        public RelationIssue RelationIssue { get; set; }

        private DbSet<DocumentRelationLine> _lines;
        public DbSet<DocumentRelationLine> Lines { get => _lines ?? (_lines = DbObject<DocumentRelationLine>.Where(drl => drl.RelationId == Id).Load()); set { _lines = value; } }

		#endregion

		/// <summary>
		/// Relations in which the given object is the parent; GetParentRelations below matches it
		/// as the child instead.
		/// </summary>
		public static DbSet<DocumentRelation> GetChildRelations(DbObject parent)
		{
			return DbObject<DocumentRelation>.Where(docRelation => docRelation.ParentId == parent.Id).Load();
		}

		public static DbSet<DocumentRelation> GetParentRelations(DbObject child)
        {
			return DbObject<DocumentRelation>.Where(docRelation => docRelation.ChildId == child.Id).Load();
		}

		public static DocumentRelation Create(RelationDef relationDef, IDocument parentDocument, IDocument childIDocument)
		{
			var docRel = new DocumentRelation {RelationDef = relationDef, ParentId = parentDocument.Id, ChildId = childIDocument.Id };
			return docRel;
		}

		public DocumentRelationLine AddLine(int lineNr)
		{
			// Reading Lines loads the existing lines first if they are not yet loaded, so the new
			// line joins that set; it copies Id as it stands at the time of the call.
			var drl = new DocumentRelationLine {RelationId = Id, ParentId = ParentId, ChildId = ChildId, ParentLineNr = lineNr};
			Lines.Add(drl);
			return drl;
		}

    }
}
