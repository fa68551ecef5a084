/*
 * Extension helpers that keep a confirmation state and a confirmation document type on HMDocument,
 * and a wrong-quantity flag on HMDocumentLot, as Worm feature values. They also load the documents
 * still awaiting confirmation. Each feature definition is fetched or created on first use and then
 * held in a static field. Load finds matching document ids through the ObjectId column of the
 * feature records, then narrows the HMDocument query by store and contractor.
 */
using System.Collections.Generic;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;

namespace Logistyka.Web.Models
{
    public static class HmDocumentExt
    {
        private const string ConfirmFeatName = "Confirm";
        private const string ConfirmDocTypeFeatName = "ConfirmDocType";
        private const string IsWrongQtyFeatName = "IsWrongQty";

        /// <summary>
        /// Cached feature definitions, null until the matching property first runs; after that the
        /// property returns the same instance.
        /// </summary>
        private static FeatureDef _confirmFdef;
        private static FeatureDef _confirmDocTypeFdef;
        private static FeatureDef _isWrongQtyFdef;

        public class ConfirmParam
        {
            public ConfirmParam(ConfirmDocType docType, int? storeId = null, int? destStoreId = null)
            {
                DocType = docType;
                StoreId = storeId;
                DestStoreId = destStoreId;
            }

            public ConfirmDocType DocType { get; }
            public int? StoreId { get; }
            public int? DestStoreId { get; }
        }

        private static FeatureDef ConfirmFdef
        {
            get
            {
                // On first access the definition is looked up by owner type and name. When none
                // exists yet, it is created with an int value and saved, so later lookups find the
                // stored definition.
                if (_confirmFdef == null)
                {
                    _confirmFdef = FeatureDef.Get(typeof(HMDocument), ConfirmFeatName);
                    if (_confirmFdef == null)
                    {
                        _confirmFdef = FeatureDef.Create<HMDocument, int>(ConfirmFeatName);
                        // Only the Confirm definition is marked revisable; the other two are
                        // created without it.
                        _confirmFdef.IsRevisable = true;
                        _confirmFdef.Save();
                    }
                }

                return _confirmFdef;
            }
        }

        private static FeatureDef ConfirmDocTypeFdef
        {
            get
            {
                if (_confirmDocTypeFdef == null)
                {
                    _confirmDocTypeFdef = FeatureDef.Get(typeof(HMDocument), ConfirmDocTypeFeatName);
                    if (_confirmDocTypeFdef == null)
                    {
                        _confirmDocTypeFdef = FeatureDef.Create<HMDocument, int>(ConfirmDocTypeFeatName);
                        _confirmDocTypeFdef.Save();
                    }
                }

                return _confirmDocTypeFdef;
            }
        }

        private static FeatureDef IsWrongQtyFdef
        {
            get
            {
                if (_isWrongQtyFdef == null)
                {
                    // Unlike the other two, this definition belongs to HMDocumentLot and holds a
                    // bool.
                    _isWrongQtyFdef = FeatureDef.Get(typeof(HMDocumentLot), IsWrongQtyFeatName);
                    if (_isWrongQtyFdef == null)
                    {
                        _isWrongQtyFdef = FeatureDef.Create<HMDocumentLot, bool>(IsWrongQtyFeatName);
                        _isWrongQtyFdef.Save();
                    }
                }

                return _isWrongQtyFdef;
            }
        }

        public static bool IsApproved(this HMDocument doc)
        {
            // Only an explicit Approved value counts; any other stored value gives false.
            return doc.Features[ConfirmFdef].GetValue<Confirm>() == Confirm.Approved;
        }

        public static void SetConfirm(this HMDocument doc, Confirm confirm, ConfirmDocType? docType = null)
        {
            doc.Features[ConfirmFdef].SetValue(confirm);
            // When docType is null the stored document type is left as it was; the document is
            // saved in both cases.
            if (docType != null) doc.Features[ConfirmDocTypeFdef].SetValue(docType);
            doc.Save();
        }

        public static void ChangeLineState(this HMDocumentLot lineLot)
        {
            // Reads the current flag, writes its negation and saves the lot, so two calls restore
            // the original state.
            lineLot.Features[IsWrongQtyFdef].SetValue(!lineLot.Features[IsWrongQtyFdef].GetValue<bool>()).Save();
        }

        /// <summary>
        /// Ilość OK
        /// </summary>
        public static bool IsQtyOk(this HMDocumentLot line)
        {
            // A lot counts as OK while its wrong-quantity flag is false.
            return !line.Features[IsWrongQtyFdef].GetValue<bool>();
        }

        public static IEnumerable<HMDocument> Load(IEnumerable<ConfirmParam> confirmParams)
        {
            // One query runs per parameter as the result is enumerated, and the results are
            // concatenated, so a document matching two parameters appears twice.
            return confirmParams.SelectMany(Load);
        }

        /// <summary>
        /// Dokumenty, dla których dane ustawienie jest aktywne
        /// </summary>
        private static DbSet<HMDocument> Load(ConfirmParam confirmParam)
        {
            const int unconfirmed = 0;
            var confirmDocTypeId = (int) confirmParam.DocType;
            var confirmTypeFdefId = ConfirmDocTypeFdef.Id;
            var confirmFdefId = ConfirmFdef.Id;

            // Feature values are matched through their text form, so both the unconfirmed value 0
            // and the document type number become strings. For example, a type whose number is 3
            // is compared against "3".
            var toConfirmText = unconfirmed.ToString();
            var kindText = confirmDocTypeId.ToString();

            // Ids of every document tagged with the requested confirmation document type, whatever
            // its confirmation state.
            var docIds = Worm.Features.Feature
                .Where(f => f.DefinitionId == confirmTypeFdefId && f.ValueText == kindText).GetVector<int?>("ObjectId");

            // Ids of documents whose Confirm value is still 0, kept only when they also appear in
            // docIds.
            var hmdIds = Worm.Features.Feature
                .Where(f => f.DefinitionId == confirmFdefId && f.ValueText == toConfirmText)
                .GetVector<int>("ObjectId")
                .Where(id => docIds.Contains(id)).ToList();

            var hmds = HMDocument.WhereIn(hd => hd.Id, hmdIds);
            // A null StoreId or DestStoreId leaves that filter off; DestStoreId is compared with
            // the document's ContractorId, not a store field.
            if (confirmParam.StoreId != null)
            {
                var storeIdValue = confirmParam.StoreId.Value;
                hmds = hmds.Where(hd => hd.StoreId == storeIdValue);
            }

            if (confirmParam.DestStoreId != null)
            {
                var destStoreId = confirmParam.DestStoreId.Value;
                hmds = hmds.Where(hd => hd.ContractorId == destStoreId);
            }

            return hmds.Load();
        }
    }
}
