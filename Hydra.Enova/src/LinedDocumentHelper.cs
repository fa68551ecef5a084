using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Core;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Towary;
using Worm;
using EnovaStore = Soneta.Magazyny.Magazyn;

namespace Hydra.Enova
{
    public abstract class LinedDocument<TDoc, TLine> : Document<TDoc>, ILinedDocument where TDoc : LinedDocument<TDoc, TLine>, IDocument, new() where TLine : DocumentLine<TDoc, TLine>, IDocumentLine, new()
    {
        [DbField("TerminRozliczenia")] public virtual DateTime Term { get; set; }

        [DbField("DostawaTermin")] public DateTime DeliveryDate { get; set; }

        [DbField("DostawaSposob", 120)] public string DeliveryMethod { get; set; }

        [DbField("Rabat")] public decimal DiscountPercent { get; set; }

        public Store StoreTo { get; set; }


        private DbSet<TLine> _lines;

        /// <summary> Pozycje dokumentu </summary>
        public DbSet<TLine> Lines => _lines ?? (_lines = Factory.GetTableAdapter<TLine>().Where(line => line.DocumentId == Id).OrderBy(line => line.OrdinalNo).Load());

        public IAddress ContractorAddress => Contractor.DefaultAddress;
        IEnumerable<IDocumentLine> ILinedDocument.Lines => Lines;

        /// <summary>
        /// Tworzy dokument i zapisuje go w enovie
        /// </summary>
        /// <returns>Wynik tworzenia </returns>
        public override Result Save()
        {
            return DocumentCreator.Create<TDoc, TLine>(this);
        }

        public Result SaveToBuffer()
        {
            return DocumentCreator.Create<TDoc, TLine>(this, true);
        }

        public Result BaseSave()
        {
            return base.Save();
        }

        /// <summary>
        /// Przelicza wartości netto.vat i brutto.
        /// </summary>
        /// <param name="recalcLines">Czy wartości pozycji mają być też przeliczone</param>
        public void RecalcValues(bool recalcLines)
        {
            var def = (DocumentDef)DocumentDef;

            bool gross = def.PriceType == PriceType.Gross;
            int pricePrecission = def.UseDefPricePrecission ? def.PricePrecission : -1;
            GrossValue = NetValue = VatValue = 0;
            foreach (TLine line in Lines)
            {
                if (recalcLines)
                    line.RecalcValues(gross, pricePrecission);
                NetValue += line.NetValue;
                VatValue += line.VatValue;
                GrossValue += line.GrossValue;
            }
        }

        private DbSet<DocumentRelation> _childRelations;

        /// <summary>
        /// Pobiera relacje dokumentu nadrzędnego.
        /// </summary>
        public DbSet<DocumentRelation> ChildRelations => _childRelations ?? (_childRelations = DocumentRelation.GetChildRelations(this));

        private DbSet<DocumentRelation> _parentRelations;

        /// <summary>
        /// Pobiera relacje dokumentu podrzędnego.
        /// </summary>
        public DbSet<DocumentRelation> ParentRelations => _parentRelations ?? (_parentRelations = DocumentRelation.GetParentRelations(this));

        public static TDoc Get(Guid? foreignGuid)
        {
            return Get(sd => sd.Guid == foreignGuid);
        }
    }

    /// <summary>
    /// Zamówienie zakupu.
    /// </summary>
    [DbTable("DokHandlowe", condition: "Kategoria=303")]
    public sealed class PurchaseOrderDocument : LinedDocument<PurchaseOrderDocument, PurchaseOrderDocumentLine>
    {
    }

    /// <summary>
    /// Pozycja dokumentu zamówienia zakupu
    /// </summary>
    [DbTable("PozycjeDokHan")]
    public sealed class PurchaseOrderDocumentLine : DocumentLine<PurchaseOrderDocument, PurchaseOrderDocumentLine>
    {
    }

    /// <summary>
    /// Dokument zakupu.
    /// </summary>
    [DbTable("DokHandlowe", condition: "Kategoria=4")]
    public sealed class PurchaseDocument : CommercialDocument<PurchaseDocument, PurchaseDocumentLine>
    {
    }

    /// <summary>
    /// Pozycja dokumentu zakupu.
    /// </summary>
    [DbTable("PozycjeDokHan")]
    public sealed class PurchaseDocumentLine : DocumentLine<PurchaseDocument, PurchaseDocumentLine>
    {

    }

    /// <summary>
    /// Definicja relacji dokumentów.
    /// </summary>
    [DbTable("DefRelHandlowych")]
    public sealed class RelationDef : EnovaObject<RelationDef>
    {
        private DbSet<ChildRelationDef> _childRealtionDefs;

        private DocumentDef _parentDefinition;

        [DbField("Typ")] public RelationType Type { get; set; }


        [DbField("Blokada")] public bool IsBlocked { get; set; }

        [DbField("ZNadrzednegoNazwa")]
        public string FromParentName { get; set; }
        [DbField("ZPodrzednegoNazwa")]
        public string FromChildName { get; set; }
        [DbField("DefinicjaNadrzednego")]
        public int ParentDefinitionId { get; set; }
        [DbField("ZachowanieKopiujCechyDokumentu")]
        public bool CopyDocumentFeatures { get; set; }
        [DbField("ZachowanieKopiujCechyPozycji")]
        public bool CopyLineFeatures { get; set; }
        [DbField("ZachowanieSynchroniujStan")]
        public bool SyncState { get; set; }
        [DbField("ZachowanieKontrahent")]
        public ContractorSyncMethod ContractorSyncMethod { get; set; }

        /// <summary>
        /// Definicje relacji dokumentów podrzędnych (infoleksewny, faktury i wydrukuy).
        /// </summary>
         public DbSet<ChildRelationDef> ChildRealtionDefs => _childRealtionDefs ?? (_childRealtionDefs = ChildRelationDef.Where(childRelationDef => childRelationDef.RelationDefId == this.Id).Load());
        public DocumentDef ParentDefinition => _parentDefinition ?? (_parentDefinition = DocumentDef.Get(ParentDefinitionId));
        /// <summary>
        /// Definicje dokumentu podrzędnego (infoleksewnego, faktury lub wydruku). W enov jest to tabela łącząca.
        /// </summary>
        /// <see cref="ChildRelationDef"/>
        public DocumentDef ChildDefinition
        {
            get
            {
                var childRelationDef = ChildRealtionDefs.FirstOrDefault();
                return childRelationDef != null ? childRelationDef.ChildDefinition : new DocumentDef();
            }
        }

        /// <summary>
        /// skrót definicji dokumentu
        /// </summary>
        public string Name
        {
            get
            {
                if (ParentDefinition != null && ChildRealtionDefs.Any() && ChildDefinition != null)
                    return ParentDefinition.Shortcut + "-" + ChildDefinition.Shortcut;
                else
                    return FromParentName;
            }
            set { }
        }
    }

    [DbTable("DefDokPodrzedne")]
    public sealed class ChildRelationDef : EnovaObject<ChildRelationDef>
    {
        private DocumentDef _childDefinition;

        private RelationDef _relationDef;

        /// <summary>
        /// Id definicji relacji.
        /// </summary>
        [DbField("Definicja")]
        public int RelationDefId { get; set; }

        /// <summary>
        /// Id definicji dokumentu nadrzędnego. Najczęściej zamówienie sprzedaży, zakupu lub inny dokument podrzędny.
        /// </summary>
        [DbField("Nadrzedna")]
        public int ParentDefinitionId { get; set; }

        /// <summary>
        /// Id definicji dokumentu podrzędnego.
        /// </summary>
        [DbField("Podrzedna")]
        public int ChildDefinitionId { get; set; }

        /// <summary>
        /// Definicja dokumentu podrzędnego. Najczęściej faktura lub zamówienie wewnętrzne.
        /// </summary>
        public DocumentDef ChildDefinition => _childDefinition ?? (_childDefinition = DocumentDef.Get(ChildDefinitionId));

        /// <summary>
        /// Definicja relacji, do której należy definicja dokumentu podrzędnego 
        /// </summary>
        public RelationDef RelationDef => _relationDef ?? (_relationDef = RelationDef.Get(RelationDefId));

        /// <summary>
        /// Zwraca definicję relacji bazując na id definicji dokumentu podrzędnego i id definicji dokumentu nadrzędnego.
        /// </summary>
        /// <param name="childDefId">Definicja dokumentu podrzędnego</param>
        /// <param name="parentDefId">Definicja dokumentu nadrzędnego</param>
        /// <returns>Definicja relacji</returns>
        public static RelationDef GetRelation(int childDefId, int parentDefId)
        {
            return Get(crd => crd.ChildDefinitionId == childDefId && crd.ParentDefinitionId == parentDefId)?.RelationDef;
        }
    }
}
