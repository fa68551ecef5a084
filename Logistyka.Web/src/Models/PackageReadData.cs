/*
 * Drives a step-by-step package reading at the device's default work center: the package is
 * identified by scanned code or id, then weight and, where needed, quantity are taken, and the
 * reading is saved. MoveNext validates the current step and advances CurrentStep, while StepInfo
 * and StepError give the prompt and error text for that step. The weight step is skipped unless
 * the default work center's routing process has the weight-registration feature set, in which case
 * the weight is read from a scale when the package step passes. Save records the reading and, at
 * the work center configured for sub-issue, posts an outgoing store document for the package's
 * yarn material and an incoming one for the sub-product, each linked to the sales order.
 */
using ApiSync;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Transactions;
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Worm.Features;
using Worm.Ui.Core;
using Result = Worm.Result;
using TypeHelper = Worm.TypeHelper;
using DocumentState = Lorvirix.Manufacture.Business.DocumentState;

namespace Logistyka.Web.Models
{
    public class PackageReadData : PackageData
    {
        /// <summary>
        /// Kept only so that StepError can quote the code that failed to match a package.
        /// </summary>
        private readonly string _scanedCode;
        public const int PackageStepNo = 1;
        public const int WeightStepNo = 2;
        public const int LastStepNo = 3;
        /// <summary>
        /// Lies outside the 1 to 3 sequence, so MoveNext never reaches it by counting up from the
        /// package step.
        /// </summary>
        public const int QtyStepNo = 15;
        /// <summary>
        /// Collects scale-read errors from the package step; StepError shows its text when it has
        /// failed.
        /// </summary>
        private readonly Result _readResult;
        public decimal Weight;
        /// <summary>
        /// Cache for RegisterWeight, filled on first access.
        /// </summary>
        private bool? _registerWeight;

        public PackageReadData()
        {

        }

        public PackageReadData(int currentStep, int packageId, string scanedCode = "", decimal? weight = null, DateTime? date = null)
            : base(currentStep, date)
        {
            _readResult = new Result();
            _scanedCode = scanedCode;

            // An empty scanned code means the package is loaded by id; otherwise it is found or
            // created from the code.
            Package = string.IsNullOrEmpty(scanedCode)
                          ? DbObject<Package>.Get(packageId)
                          : Package.GetOrCreate(scanedCode);

            Quantity = Package.Quantity;
            // A weight passed in takes precedence over the one stored on the package.
            Weight = weight ?? Package.Weight;
        }

        public PackageReadData(DateTime? date)
            : base(PackageStepNo, date)
        {
        }

        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case PackageStepNo:
                        return "KOD PACZKI zeskanuj lub wprowadź ręcznie";
                    case QtyStepNo:
                        return "Wprowadź ilość";
                    case WeightStepNo:
                        return "Wprowadź wagę";
                    case LastStepNo:
                        return "Zatwierdź zapis";
                    default:
                        return base.StepInfo;
                }
            }
        }

        public override string StepError
        {
            get
            {
                switch (CurrentStep)
                {
                    case PackageStepNo:
                        // When the scale read succeeded, a package that is not new can only have
                        // failed the step by having been read here already; otherwise the code did
                        // not match.
                        return !_readResult.Fail
                                   ? (WasReaded()
                                          ? $"Paczka {Package.Shortcut} została już odczytana na stanowisku {DefaultWorkCenter.Name}"
                                          : "Błędny numer paczki " + _scanedCode)
                                   : _readResult.ToString();
                    case QtyStepNo:
                        return "Ilość w paczce musi być większa od 0";
                    case WeightStepNo:
                        return $"Wprowadzona waga paczki przekaracza maksymalną wartość {Settings.Instance.MaxPackageWeight}kg";
                    default:
                        return base.StepError;
                }
            }
        }

        public Process Process
        {
            get
            {
                // A new parent has no routing yet, so an empty process is returned.
                if (Parent.IsNew) return new Process();

                var defaultWc = DefaultWorkCenter;
                // Uses the parent line when it sits on this device's work center, otherwise its
                // first routing child there, and falls back to the process of a fresh empty
                // routing line when neither matches.
                var line = Parent.WorkCenterId == defaultWc.Id
                               ? Parent
                               : Parent.RoutingChildren.FirstOrDefault(rl => rl.WorkCenterId == defaultWc.Id) ??
                                 new RoutingLine();
                return line.Process;
            }
        }

        private static WorkCenter DefaultWorkCenter
        {
            get { return DeviceConfig.Current.DefaultWorkCenter; }
        }

        public bool RegisterWeight
        {
            get
            {
                // Computed once and cached; false for a new parent, and a missing feature value
                // counts as false.
                return (_registerWeight ?? (_registerWeight = !Parent.IsNew && (bool)(Process.Features[Settings.Instance.RegWeightProcFeature].Value ?? false))).Value;
            }
        }

        public static decimal GetWeight(Result result)
        {
            // The scale reading's first item is the weight; on failure zero is returned and the
            // errors stay in the passed result.
            var readDetail = AxisTcpClient.Read(result);
            return result.Succeed ? readDetail.Item1 : decimal.Zero;
        }

        public override void MoveNext()
        {
            switch (CurrentStep)
            {
                case PackageStepNo:
                    // A package passes only if it already exists and has no reading at this work
                    // center.
                    IsValid = !Package.IsNew && !WasReaded();
                    if (IsValid)
                    {
                        if (!RegisterWeight)
                        {
                            // Together with the increment at the end of the method, this moves
                            // from step 1 straight to step 3, skipping the weight step.
                            CurrentStep++;
                        }
                        else
                        {
                            // With weight registration on, the scale is read here and the step
                            // advances to the weight step only if the read succeeded.
                            var w = GetWeight(_readResult);
                            IsValid = _readResult.Succeed;
                            if (IsValid) Weight = w;
                        }
                    }
                    break;
                case QtyStepNo:
                    IsValid = Quantity > 0;
                    break;
                case WeightStepNo:
                    // The weight must be strictly below the configured maximum.
                    IsValid = Weight < Settings.Instance.MaxPackageWeight;
                    if (DefaultWorkCenter.Shortcut == Settings.Instance.PackageSubIssueWorkCenterShortcut)
                    {
                        var bom = Parent.BaseBom;
                        var subLines = GetSubMaterialLine(bom).ToArray();
                        if (subLines.Any())
                        {
                            // Expected weight is yarn per batch scaled to the package, e.g. yarn
                            // lines summing 40 with BatchSize 100 and package quantity 50 give 40
                            // / 100 * 50 = 20.
                            var weightOut = subLines.Sum(bl => bl.Quantity) / bom.BatchSize * Package.Quantity;

                            // Relative deviation against the expected weight, e.g. a read of 23
                            // against 20 gives 0.15, which exceeds a setting of 10 percent and
                            // sets the confirmation dialog without making the step invalid.
                            if (Math.Abs(Weight - weightOut) / weightOut > (decimal)Settings.Instance.MaxPackageWeightDiffPercent / 100)
                                DialogMsg =
                                    $"Odczytana waga paczki różni się od wagi wynikającej z struktury '{bom.Shortcut}' zlecenia '{Parent.WorkOrderLine.WorkOrderShortcut}'. Czy kontynuować?";
                        }
                    }
                    break;
            }
            // On the last step no case applies, so CurrentStep stays put.
            if (IsValid && CurrentStep != LastStepNo) CurrentStep++;
        }

        private bool WasReaded()
        {
            return Package.Readings.Any(pr => pr.WorkCenterId == DefaultWorkCenter.Id);
        }

        public override void MovePrev()
        {
            // Mirrors the double advance in MoveNext, so going back from the last step also skips
            // the weight step when no weight is registered.
            if (CurrentStep == LastStepNo && !RegisterWeight)
                CurrentStep--;
            base.MovePrev();
        }

        public void SetQty(decimal quantity)
        {
            // Updates both this model and the package, and saves the package at once.
            Quantity = Package.Quantity = quantity;
            Package.Save();
        }

        public override Result Save()
        {
            var result = new Result();
            var defaultWc = DefaultWorkCenter;
            // Checked again on save, since another reading may have been recorded after the
            // package step.
            if (WasReaded())
            {
                return result.AddError("Paczka " + Package.Shortcut + " została już odczytana na stanowisku " + defaultWc.Name);
            }

            // A zero weight leaves the stored package weight unchanged.
            if (Weight != decimal.Zero)
            {
                Package.Weight = Weight;
                result.Append(Package.Save());
            }

            // The reading is recorded even if saving the weight added an error to the result.
            result.Append(Package.Read(defaultWc, Date));

            // Store documents are created only after a successful reading at the sub-issue work
            // center.
            if (result.Succeed && defaultWc.Shortcut == Settings.Instance.PackageSubIssueWorkCenterShortcut)
            {
                result.Append(CreateDocuments());
            }
            return result;
        }

        private Result CreateDocuments()
        {
            var res = new Result();
            var bom = Parent.BaseBom;
            var item = bom.Item;
            // The sub-product's shortcut is derived from the BOM item through a configured format,
            // and an Enova article with that code must exist.
            var subProductShortcut = TypeHelper.Format(item, Settings.Instance.PackageSubInputItemFormat);
            var wol = Parent.WorkOrderLine;
            var subProductArt = NamedEnovaObject<Article>.Get(subProductShortcut);
            var subMatLines = GetSubMaterialLine(bom).ToArray();

            if (subProductArt == null)
            {
                return res.AddError("Brak towaru Enova o kodzie " + subProductShortcut);
            }

            if (!subMatLines.Any())
            {
                return res.AddError("W strukturze " + bom.Shortcut + " zlecenia " + wol.WorkOrderShortcut + " brak przędzy(Towar Enova, gdzie cecha Grupa=Przędza)");
            }

            // The sub-product item is reused if one with that shortcut exists; otherwise it is
            // cloned from the BOM item and tied to the Enova article.
            var subProd = DbObject<Item>.Get(it => it.Shortcut == subProductShortcut);

            if (subProd == null)
            {
                subProd = item.CloneAsNew();
                subProd.Article = subProductArt;
                subProd.Save();
            }

            var salesOrder = wol.SalesOrderLine.MainDocument;
            var quantity = Package.Quantity;

            // Each yarn line's quantity is scaled from the batch to the package, e.g. 40 per batch
            // of 100 with package quantity 50 gives 20; price 0 leaves the line's value unset.
            var result = CreateOutputDocument(salesOrder,
                subMatLines.Select(bl => new Tuple<Item, double, double>(bl.Item, (double)(quantity * (bl.Quantity / bom.BatchSize)), 0d)));

            res.Append(result);
            if (result.Succeed)
            {
                // The outgoing document's net value becomes the incoming document's value; 0 is
                // used when the result data is not a StoreDocument.
                var subDoc = result.Data as StoreDocument;
                var value = subDoc != null ? subDoc.NetValue : 0m;
                res.Append(CreateInputDocument(salesOrder, subProd, (double)quantity, (double)value));
            }
            return res;
        }

        private static IEnumerable<BOMLine> GetSubMaterialLine(IBOM bom)
        {
            // Selects input lines whose article feature Grupa equals Przędza; a missing feature
            // value is compared as an empty string.
            return bom.Lines.Where(bl => bl.Input && (bl.Item.Article.NativeFeatures["Grupa"].Value ?? string.Empty).ToString() == "Przędza");
        }

        private Result CreateOutputDocument(SalesOrder salesOrder,
                                            IEnumerable<Tuple<Item, double, double>> lines)
        {
            var result = new Result();
            var store = NamedEnovaObject<Store>.Get(Settings.Instance.PackageSubOutputStore);
            if (store == null)
            {
                return result.AddError("(Settings.ini PackageSubOutputStore)Brak zdefiniowanego magazynu w Enova '" + Settings.Instance.PackageSubOutputStore + "'");
            }

            var docDef = NamedEnovaObject<DocumentDef>.Get(Settings.Instance.PackageSubOutputDocumentDef);
            if (docDef == null) return result.AddError("(Settings.ini PackageSubOutputDocumentDef)Brak zdefiniowanej definicji dokumentu w Enova '" + Settings.Instance.PackageSubOutputDocumentDef + "'");

            return CreateDocument(store, docDef, salesOrder, lines, false);
        }

        private Result CreateInputDocument(SalesOrder salesOrder, Item item, double quantity, double price)
        {
            var result = new Result();
            var store = NamedEnovaObject<Store>.Get(Settings.Instance.PackageSubInputStore);
            if (store == null)
            {
                return result.AddError("(Settings.ini PackageSubInputStore)Brak zdefiniowanego magazynu w Enova '" + Settings.Instance.PackageSubInputStore + "'");
            }

            var docDef = NamedEnovaObject<DocumentDef>.Get(Settings.Instance.PackageSubInputDocumentDef);
            if (docDef == null)
                return result.AddError("(Settings.ini PackageSubInputDocumentDef)Brak zdefiniowanej definicji dokumentu w Enova '" + Settings.Instance.PackageSubInputDocumentDef + "'");
            return result.
                Append(CreateDocument(store, docDef, salesOrder, new[] { new Tuple<Item, double, double>(item, quantity, price) }, true));
        }

        /// <summary>
        /// Builds the Hm document, turns it into a store document tied to the sales order, links
        /// the two through a document relation and saves it as approved.
        /// </summary>
        private Result CreateDocument(Store store, DocumentDef documentDef, SalesOrder salesOrder, IEnumerable<Tuple<Item, double, double>> lines, bool input)
        {
            var result = new Result();
            var hmDoc = store.CreateHmDocument(documentDef, input, salesOrder.Shortcut, salesOrder.Contractor);
            foreach (var line in lines)
            {
                var buser = line.Item1.Article;
                var hmLine = new HmDocumentLine
                {
                    Article = buser,
                    Shortcut = buser.Shortcut,
                    DocumentKind = HMDocumentKind.OU_RW,
                    Um = buser.Um,
                    Description = buser.Name,
                    Quantity = line.Item2,
                };
                var value = line.Item3;
                // Price and net value are set only for a positive value, with price as value per
                // unit, e.g. 120 over quantity 20 gives 6.
                if (value > 0)
                {
                    hmLine.Price = value / line.Item2;
                    hmLine.NetValue = value;
                }
                hmDoc.Lines.Add(hmLine);
            }
            // The Hm document is saved before the relation is looked up, so it is already stored
            // when the missing-relation error is returned.
            hmDoc.Save();
            var doc = HMDocument.CreateStoreDocument(hmDoc);
            doc.NativeFeatures["Zlecenie"].Value = salesOrder.Shortcut;

            // The relation definition between this document type and the sales order's type must
            // be set up in Enova, otherwise the error is returned.
            var rd = ChildRelationDef.GetRelation(documentDef.Id, salesOrder.DocumentDefId);
            if (rd == null) result.AddError(string.Format("Brak zdefiniowanej relacji dokumnetów {0}-{1} w Enova",
                                                          salesOrder.DocumentDef.Shortcut,
                                                          documentDef.Shortcut));

            if (!result.Succeed) return result;
            var r = DocumentRelation.Create(rd, salesOrder, (IDocument)doc);
            doc.ChildRelations.Add(r);
            return result.Succeed ? HMDocument.SaveStoreDocument(hmDoc, doc, DocumentState.Approved) : result;
        }

    }
}
