/*
 * Guides a multi-step wizard for recording damaged goods: scan a lot, choose an article,
 * optionally scan the source location, enter the damaged quantity, then save. Valid checks the
 * input of the current step. At the source step it pre-fills Quantity, either from the stock in
 * the scanned location or, when no location was scanned, from the lot's quantity not yet placed in
 * any location. Save takes the quantity off the scanned location, if there is one. It then saves
 * an internal shift document to the quality-control rejected store and a store document built from
 * it, collecting every outcome in one Result.
 */
using System;
using Hydra.Core;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;

namespace Logistyka.Web.Models
{
    public class BrokenPartData : LocationBase
    {
        /// <summary>
        /// These step numbers are the values of CurrentStep, and StepInfo, Valid and MovePrev all
        /// switch on them, so their order is the order of the wizard.
        /// </summary>
        public const int LotStepNo = 1;
        public const int ArticleStepNo = 2;
        public const int SourceStepNo = 3;
        public const int QtyStepNo = 4;
        public const int LastStepNo = 5;

        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case LotStepNo:
                        return "Zeskanuj kod partii";
                    case ArticleStepNo:
                        return "Wybierz produkt";
                    case SourceStepNo:
                        return "Zeskanuj kod lokalizacji lub pomiń ten krok";
                    case QtyStepNo:
                        return "Podaj ilość uszkodzonych";
                    case LastStepNo:
                        return "Zapisz lub cofnij i zmień";
                    default:
                        return null;
                }
            }
        }

        protected override Result Valid()
        {
            Result result = new Result();

            // Loaded once before the switch for every step; Stock.Get can give null when the lot
            // has no stock in the source location, which the source step turns into an error.
            Stock stock = Stock.Get(Source, Lot);
            double qtyToPlace = Lot.GetToPlaceQty();
            bool isSourceNew = Source.IsNew;

            switch (CurrentStep)
            {
                case LotStepNo:
                    if (Lot.IsNew)
                    {
                        result.AddError("Błędny nr partii '" + CleanLotShortcut + "' / nie wystawiony dokument PW");
                    }
                    IsValid = !Lot.IsNew;
                    break;
                case SourceStepNo:
                    // An unscanned (new) source means the damaged goods come from the lot's
                    // unplaced quantity, e.g. 12 unplaced units pre-fill Quantity with 12.
                    if (isSourceNew)
                    {
                        Quantity = qtyToPlace;
                    }
                    else if (stock == null)
                    {
                        result.AddError("Towar nie znajduje się w lokalizacji");
                    }
                    else
                    {
                        Quantity = stock.Quantity;
                    }
                    break;
                case QtyStepNo:
                    // Comparing against double.Epsilon rejects zero and negative quantities.
                    if (Quantity < double.Epsilon)
                    {
                        result.AddError("Ilość musi być większa od 0");
                    }
                    else if (isSourceNew ? (Quantity > qtyToPlace) : (Quantity > stock.Quantity))
                    {
                        result.AddError("Ilość większa niż ilość" + (isSourceNew ? " nierozłożona w lokalizacjach" : " w lokalizacji"));
                    }
                    break;
                default:
                    IsValid = true;
                    break;
            }

            return result;
        }

        public override void MovePrev()
        {
            // With a single article, this extra decrement together with base.MovePrev carries the
            // wizard back from the source step past the article step.
            if (CurrentStep == SourceStepNo && HasOneArticle)
            {
                CurrentStep--;
            }
            base.MovePrev();
        }

        public Result Save()
        {
            Result result = new Result();

            // zdejmujemy z magazynu
            Location source = Source;
            // Skipped for an unscanned location, where there is no location stock to take down.
            if (!source.IsNew)
            {
                result.Append(Location.Move(source, null, Lot, Quantity));
            }

            // The shift document's source store is the device's configured store when no location
            // was scanned, otherwise the scanned location's store.
            HMDocument shiftDocument = CreateShiftDocument(Lot, Quantity, source.IsNew ? DeviceConfig.Current.Store : source.Store);
            result.Append(shiftDocument.Save());

            // The store document is built from the shift document and sent to the store whose id
            // was put in ContractorId, the quality-control rejected store.
            var storeDoc = HMDocument.CreateStoreDocument(shiftDocument);
            storeDoc.StoreTo = Hydra.Enova.Store.Get(shiftDocument.ContractorId);
            // Each result is appended with no early return, so later saves still run after an
            // earlier failure and the caller must inspect the combined Result.
            result.Append(HMDocument.SaveStoreDocument(shiftDocument, storeDoc, default(DocumentState)));
            return result;
        }

        /// <summary>
        /// Builds an unsaved internal document with one line and one lot entry, both carrying the
        /// same quantity and the article's shortcut, described as "uszkodzone".
        /// </summary>
        private static HMDocument CreateShiftDocument(ILot lot, double quantity, Hydra.Enova.Store sourceStore)
        {
            HMDocument document = new HMDocument
            {
                ContractorId = CreateLocationData.QualtiyControlRejectedStore.Id,
                Date = Factory.DbNow,
                DocumentKind = HMDocumentKind.InternalKind,
                Name = Logistyka.Web.Settings.MMToOrderDocumentDef.Shortcut,
                Description = "uszkodzone",
                StoreId = sourceStore.Id
            };
            IArticle article = lot.Article;
            HmDocumentLine line = new HmDocumentLine();
            line.Shortcut = article.Shortcut;
            // The cast throws unless the lot's article is a Hydra.Enova.Article.
            line.Article = (Hydra.Enova.Article)article;
            line.Description = article.Name;
            line.Quantity = quantity;
            line.Um = article.Um;
            line.Lots.Add(new HMDocumentLot
            {
                State = Worm.Ui.Core.ObjectState.New,
                Shortcut = article.Shortcut,
                Quantity = quantity,
                Lot = lot.Shortcut
            });
            document.Lines.Add(line);
            return document;
        }

        public BrokenPartData()
        {
        }
    }
}
