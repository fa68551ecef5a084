/*
 * Drives a two-step confirmation of warehouse transfer documents linked by an MmZw relation. The
 * first step picks a target store from the stores those documents transfer to, and the second
 * lists the documents headed for that store. The chosen store is kept in Store, which must be set
 * before StockDocument is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientCenter;
using Hydra;
using Hydra.Core;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Worm.Features;

namespace Logistyka.Web.Models
{
    public class ConfirmMmZwData : ConfirmMmDataBase
    {
        public const int StockStepNo = 1;
        public const int LastStepNo = 2;

        public override ConfirmDocType DocType
        {
            get { return ConfirmDocType.WorkOrderMm; }
        }

        public IEnumerable<String> Stores
        {
            // For each document this takes the store of the first MmZw child document; a document
            // with no such relation yields null, and Distinct keeps that null as a single entry.
            get { return Documents.Select(d => d.StoreDocument.ChildRelations.FirstOrDefault(ch => ch.Type == RelationType.MmZw)?.ChildDocument.Store.Shortcut).Distinct(); }
        }

        public IEnumerable<HMDocument> StockDocument
        {
            get
            {
                // This applies the same first-MmZw-child rule as Stores, so a document appears
                // here only when its shortcut in Stores equals the selected store's.
                return Documents.Where(d => d.StoreDocument.ChildRelations.FirstOrDefault(IsMmZwRelation)?.ChildDocument.Store.Shortcut == Store.Shortcut);
            }
        }

        public Store Store { get; set; }

        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case StockStepNo:
                        return "Wybierz magazyn";
                    case LastStepNo:
                        return "Wybierz dokument";
                }
                return base.StepInfo;
            }
        }

        public ConfirmMmZwData(string docType)
        {
            DocumentType = docType;
        }

        public override void MoveNext()
        {
            // The step advances without any check, so stepping past LastStepNo leaves StepInfo to
            // fall back to the base text.
            CurrentStep++;
        }

        private bool IsMmZwRelation(DocumentRelation ch)
        {
            return ch.Type == RelationType.MmZw;
        }
    }
}
