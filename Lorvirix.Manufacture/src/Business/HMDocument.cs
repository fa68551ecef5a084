/*
 * Dokument magazynowy produkcji: kept here first, then sent to the ERP (enova) as a store
 * document through Hydra.Enova; ForeignId is the ERP document once it is sent. The issue
 * documents book the issues of a work order: the materials issued (RW, "output" of the store)
 * and the products received (PW, "input" to the store).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Core;
using Hydra.Enova;
using Worm;
using Worm.Ui.Core;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("HMDocument")]
    public class HMDocument : ManufactureObject<HMDocument>
    {
        private Store _store;
        private DbSet<HmDocumentLine> _lines;

        /// <summary>
        /// Shortcut of the ERP document definition.
        /// </summary>
        [DbField(50)]
        public string Name { get; set; }

        [DbField(50)]
        public string Series { get; set; }

        [DbField(1000)]
        public string Description { get; set; }

        [DbField]
        public DateTime Date { get; set; }

        [DbField]
        public HMDocumentKind DocumentKind { get; set; }

        [DbField]
        public int StoreId { get; set; }

        /// <summary>
        /// The contractor of the document, or the target store of a shift (MM) document.
        /// </summary>
        [DbField]
        public int ContractorId { get; set; }

        [DbField(FieldFlags.Indexed)]
        public int ForeignId { get; set; }

        [DbField]
        public DocumentState State { get; set; }

        public Store Store
        {
            get => _store ?? (_store = DbObject<Store>.Get(StoreId));
            set { StoreId = value?.Id ?? ZeroId; _store = value; }
        }

        /// <summary>
        /// The lines of the document; saved with it.
        /// </summary>
        public DbSet<HmDocumentLine> Lines => _lines ?? (_lines = IsNew
            ? new DbSet<HmDocumentLine>()
            : DbObject<HmDocumentLine>.Where(l => l.DocumentId == Id).OrderBy(l => l.Id).Load());

        /// <summary>
        /// The ERP document once sent; null before.
        /// </summary>
        public StoreDocument StoreDocument => DbObject<StoreDocument>.Get(ForeignId);

        public override void Clear()
        {
            base.Clear();
            _store = null;
            _lines = null;
        }

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            if (string.IsNullOrEmpty(Name))
                result.AddError(nameof(Name), "Dokument musi mieć definicję dokumentu.");
            if (Date == default(DateTime))
                Date = Factory.DbNow;
        }

        protected override void OnAfterSave(Result result)
        {
            base.OnAfterSave(result);
            if (_lines == null)
                return;
            foreach (var line in _lines)
            {
                line.DocumentId = Id;
                result.Append(line.Save());
            }
        }

        protected override void OnBeforeDelete(Result result)
        {
            base.OnBeforeDelete(result);
            if (ForeignId != ZeroId)
                result.AddError("Nie można usunąć dokumentu przekazanego do enova.");
        }

        protected override void OnAfterDelete(Result result)
        {
            base.OnAfterDelete(result);
            result.Append(DbObject<HmDocumentLine>.Where(l => l.DocumentId == Id).Load().Delete());
        }

        public override string ToString()
        {
            return $"{Name} {StoreDocument?.Shortcut}".Trim();
        }

        #region ERP store document

        /// <summary>
        /// Builds the ERP store document of the document (not saved): its definition, store,
        /// date and description, the target store of a shift (MM) or else the contractor, and a
        /// line per lot of each line (a line without lots keeps its own lot).
        /// </summary>
        public static StoreDocument CreateStoreDocument(HMDocument hmDocument)
        {
            var definition = DocumentDef.Get(hmDocument.Name);
            if (definition == null)
                throw new WormException($"Brak definicji dokumentu '{hmDocument.Name}' w enova");
            var document = new StoreDocument
            {
                DocumentDefId = definition.Id,
                StoreId = hmDocument.StoreId,
                Date = hmDocument.Date == default(DateTime) ? Factory.DbNow : hmDocument.Date,
                Description = hmDocument.Description
            };
            if (definition.Type == ShiftDocumentType)
                document.StoreTo = DbObject<Store>.Get(hmDocument.ContractorId);
            else
                document.ContractorId = hmDocument.ContractorId;

            foreach (var line in hmDocument.Lines)
            {
                var lots = line.Lots.Where(l => l.Quantity != 0).ToArray();
                if (lots.Any())
                    foreach (var lot in lots)
                        document.Lines.Add(CreateStoreDocumentLine(line, lot.Lot, lot.Quantity));
                else
                    document.Lines.Add(CreateStoreDocumentLine(line, line.Lot, line.Quantity));
            }
            return document;
        }

        /// <summary>
        /// The type of the ERP shift (MM) document definitions.
        /// </summary>
        private const int ShiftDocumentType = 106;

        private static StoreDocumentLine CreateStoreDocumentLine(HmDocumentLine line, string lot, double quantity)
        {
            var article = line.Article;
            var documentLine = new StoreDocumentLine
            {
                ArticleId = line.ArticleId,
                Quantity = quantity,
                Um = string.IsNullOrEmpty(line.Um) ? article?.Um : line.Um,
                Description = line.Description,
                PriceValue = line.Price,
                NetValue = line.Quantity == 0 ? 0m : (decimal)(line.NetValue * quantity / line.Quantity)
            };
            if (!string.IsNullOrEmpty(lot))
                documentLine.LotGroup = LotGroup.Get(lot, article) ?? new LotGroup { Shortcut = lot, ArticleId = line.ArticleId };
            return documentLine;
        }

        /// <summary>
        /// Sends the document to the ERP: builds the store document unless given, saves it there
        /// (in the buffer for the new and buffered states, approved otherwise) and marks the
        /// document and its lines with the ERP ids. Data is the ERP document (as the web app's callers read it).
        /// </summary>
        public static Result SaveStoreDocument(HMDocument hmDocument, StoreDocument storeDocument = null, DocumentState state = default(DocumentState))
        {
            var result = new Result();
            if (hmDocument.IsNew)
                result.Append(hmDocument.Save());
            if (result.Fail)
                return result;
            if (hmDocument.ForeignId != ZeroId)
                return result.AddError($"Dokument {hmDocument.Name} został już przekazany do enova.");
            if (!hmDocument.Lines.Any())
                return result.AddError($"Dokument {hmDocument.Name} nie ma pozycji.");
            try
            {
                storeDocument = storeDocument ?? CreateStoreDocument(hmDocument);
            }
            catch (WormException e)
            {
                return result.AddError(e.Message);
            }
            var buffered = state == DocumentState.New || state == DocumentState.Buffor || state == DocumentState.Buffered;
            var save = buffered ? storeDocument.SaveToBuffer() : storeDocument.Save();
            result.Append(save);
            if (save.Fail || !(save.Data is int foreignId) || foreignId == ZeroId)
                return result.Fail ? result : result.AddError($"Nie utworzono dokumentu {hmDocument.Name} w enova.");

            hmDocument.ForeignId = foreignId;
            hmDocument.State = state;
            var erpLines = DbObject<StoreDocumentLine>.Where(l => l.DocumentId == foreignId).OrderBy(l => l.LineNr).Load().ToList();
            var erpLine = 0;
            foreach (var line in hmDocument.Lines)
            {
                var count = Math.Max(1, line.Lots.Count(l => l.Quantity != 0));
                if (erpLine < erpLines.Count)
                    line.ForeignId = erpLines[erpLine].Id;
                foreach (var lot in line.Lots)
                    lot.State = ObjectState.Saved;
                erpLine += count;
            }
            result.Append(hmDocument.Save());
            var saved = DbObject<StoreDocument>.Get(foreignId);
            result.AddInfo(WorkOrder.DocumentNumberMessage + saved?.Shortcut);
            result.Data = saved;
            return result;
        }

        /// <summary>
        /// Books the received products (output issues) of a work order: a document of the type's
        /// input definition into the store, related to the order's sales order by the type's
        /// input relation. Data is the document's id.
        /// </summary>
        public static Result CreateIssueInputDocument(IssueParams issueParams, IEnumerable<WorkOrderIssue> issues, WorkOrder workOrder, Store store)
        {
            var type = issueParams?.WorkOrderType ?? workOrder.WorkOrderType;
            var result = new Result();
            if (type?.InputDocumentDef == null)
                return result.AddError($"Brak definicji dokumentu przychodu dla typu zlecenia {type?.Symbol} zlecenia {workOrder.Shortcut}.");
            var state = issueParams != null && issueParams.ToBuffer ? DocumentState.Buffered : DocumentState.Approved;
            return CreateIssueDocument(issues.ToArray(), workOrder, store ?? type.InputStore, type.InputDocumentDef, HMDocumentKind.Input,
                workOrder.Shortcut, type.InputDocumentRelationDef, state, true);
        }

        /// <summary>
        /// Books the materials issued (input issues, good and scrap) to a work order: a document
        /// of the given definition (by default the type's output definition) from the store.
        /// Data is the document's id.
        /// </summary>
        public static Result CreateIssueOutputDocument(IEnumerable<WorkOrderIssue> issues, WorkOrder workOrder, Store store,
            string documentDef = null, string description = null, RelationDef relationDef = null, DocumentState? state = null)
        {
            var result = new Result();
            var type = workOrder.WorkOrderType;
            var definition = string.IsNullOrEmpty(documentDef) ? type?.OutputDocumentDef : DocumentDef.Get(documentDef);
            if (definition == null)
                return result.AddError($"Brak definicji dokumentu rozchodu '{documentDef}' dla zlecenia {workOrder.Shortcut}.");
            return CreateIssueDocument(issues.ToArray(), workOrder, store, definition, HMDocumentKind.Output,
                string.IsNullOrEmpty(description) ? workOrder.Shortcut : description,
                relationDef ?? (string.IsNullOrEmpty(documentDef) ? type?.OutputDocumentRelationDef : null),
                state ?? type?.OutputDocumentState ?? DocumentState.Approved, false);
        }

        private static Result CreateIssueDocument(WorkOrderIssue[] issues, WorkOrder workOrder, Store store, DocumentDef definition,
            HMDocumentKind kind, string description, RelationDef relationDef, DocumentState state, bool input)
        {
            var result = new Result();
            if (!issues.Any())
                return result.AddError($"Brak rejestracji do dokumentu {definition.Shortcut} zlecenia {workOrder.Shortcut}.");
            if (store == null)
                return result.AddError($"Brak magazynu dokumentu {definition.Shortcut} zlecenia {workOrder.Shortcut}.");
            var salesOrder = workOrder.SalesOrderDocument;
            var hmDocument = new HMDocument
            {
                Name = definition.Shortcut,
                Date = Factory.DbNow,
                DocumentKind = kind,
                Description = description,
                StoreId = store.Id,
                ContractorId = salesOrder != null && !salesOrder.IsNew ? salesOrder.ContractorId : ZeroId
            };
            foreach (var issue in issues)
            {
                var article = issue.Item?.Article;
                if (article == null)
                    return result.AddError($"Składnik rejestracji zlecenia {workOrder.Shortcut} nie ma towaru enova.");
                var quantity = input ? issue.IssueQty : issue.IssueQty + issue.ScrapQty;
                var line = new HmDocumentLine
                {
                    Article = article,
                    Shortcut = article.Shortcut,
                    Description = article.Name,
                    DocumentKind = kind,
                    Um = string.IsNullOrEmpty(issue.Um) ? article.Um : issue.Um,
                    Quantity = (double)quantity,
                    Lot = input ? issue.Lot : null,
                    WorkOrderIssueId = issue.Id
                };
                if (!input)
                    foreach (var lotIssue in issue.LotIssues.Where(l => l.Quantity != 0 && !string.IsNullOrEmpty(l.LotGroupShortcut)))
                        line.Lots.Add(new HMDocumentLot { Shortcut = article.Shortcut, Lot = lotIssue.LotGroupShortcut, Quantity = (double)lotIssue.Quantity, State = ObjectState.New });
                hmDocument.Lines.Add(line);
            }
            result.Append(hmDocument.Save());
            if (result.Fail)
                return result;

            StoreDocument storeDocument;
            try
            {
                storeDocument = CreateStoreDocument(hmDocument);
            }
            catch (WormException e)
            {
                return result.AddError(e.Message);
            }
            // The ERP lines follow the issues; each takes its issue's ERP features.
            var erpLine = 0;
            foreach (var issue in issues)
            {
                var lines = input ? 1 : Math.Max(1, issue.LotIssues.Count(l => l.Quantity != 0 && !string.IsNullOrEmpty(l.LotGroupShortcut)));
                for (var i = 0; i < lines && erpLine < storeDocument.Lines.Count; i++, erpLine++)
                    foreach (var feature in issue.NativeFeatures)
                        storeDocument.Lines[erpLine].NativeFeatures[feature.Key].Value = feature.Value;
            }
            if (relationDef != null && salesOrder != null && !salesOrder.IsNew)
                storeDocument.ChildRelations.Add(DocumentRelation.Create(relationDef, salesOrder, storeDocument));

            result.Append(SaveStoreDocument(hmDocument, storeDocument, state));
            if (result.Fail)
                return result;

            foreach (var issue in issues.Where(i => !i.IsNew))
            {
                issue.StoreDocumentId = hmDocument.Id;
                if (!input && ManufactureModule.Settings.WorkOrderIssueSetCostAfterIssue)
                    issue.Cost = issue.StoreDocumentLines.Sum(l => l.StoreDocumentLine.NetValue);
                result.Append(issue.Save());
            }
            result.Data = hmDocument.Id;
            return result;
        }

        #endregion
    }
}
