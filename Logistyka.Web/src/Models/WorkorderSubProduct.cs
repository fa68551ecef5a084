/*
 * Runs a three-step wizard that generates product lot packages from the semi-product lots chosen
 * for a work order. Step 1 checks the work order, requires semi-product input lines and checks
 * that the packing features used for pallet sizing are filled. LineStepNo requires a chosen lot
 * for every line, none of them already used by an existing package, and LastStepNo only confirms.
 * CreatePackages then sizes pallets from MaxProductQty and those features, saves one package per
 * pallet plus one for overproduction, and clears the taken quantities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logistyka.Web.Controllers;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;
using Feature = Worm.Features.Feature;
using static Worm.Features.FeatureDef;
namespace Logistyka.Web.Models
{
    public class WorkorderSubProduct : WorkOrderDataBase
    {
        /// <summary>
        /// Extra packages added in CreatePackages beyond the number MaxProductQty needs.
        /// </summary>
        private const int PalletForOverproduction = 1;

        public const int LineStepNo = 2;

        public const int LastStepNo = 3;

        private FeatureDef _useToGenLotFDef;

        /// <summary>
        /// BOM line flag choosing the line whose lot names the packages. It is cached after the
        /// first lookup, while UsedToGenLotFDef below is looked up on every access.
        /// </summary>
        private FeatureDef UseToGenLotFDef => _useToGenLotFDef ?? (_useToGenLotFDef = Get(typeof(BOMLine), "bl_nastaw_wiodacy"));
        private FeatureDef UsedToGenLotFDef => Get(typeof(PackageItem), "UsedToGenLot");

        public WorkorderSubProduct() : base("ZP") { }

        /// <summary>
        /// Rebuilt on each access from semi-product input lines; lines still having quantity to
        /// issue come first, then lines are ordered by shortcut.
        /// </summary>
        public List<BomLineChooseLot> BomLines => WorkOrder.BomLines
            .Where(l => l.Input && l.Item.Type == ItemType.Semiproduct)
            .Select(bl => new BomLineChooseLot { BomLineId = bl.Id, WorkOrderId = WorkOrderId, Type = InputIssueType.LotOnly }).OrderByDescending(bl => bl.ToIssueQty > 0).ThenBy(bl => bl.Shortcut).ToList();

        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {

                    case LineStepNo:
                        return "Wybierz partie półwyrobów";
                    case LastStepNo:
                        return "Czy przejść do wydruku etykiet?";
                }
                return base.StepInfo;
            }
        }

        /// <summary>
        /// The smallest MaxProductQty among lines, so the scarcest semi-product limits output. With
        /// no lines, DefaultIfEmpty yields null and the value is 0.
        /// </summary>
        public int MaxProductQty => BomLines.DefaultIfEmpty().Min(bl => bl?.MaxProductQty ?? 0);

        protected internal override Result Valid()
        {
            var result = new Result();

            switch (CurrentStep)
            {
                case 1:
                    result = base.Valid();
                    if (!result.Succeed)
                        break;
                    if (!BomLines.Any())
                        result.AddError("W zleceniu nie występują półwyroby");
                    ValidFeatures(result);
                    break;
                case LineStepNo:
                    // A new (unsaved) chosen stock means no lot was picked for that line.
                    if (BomLines.Any(bld => bld.ChoosedStock.IsNew))
                    {
                        result.AddError("Nie została wskazane partie dla wszystkich połwyrobów");
                        break;
                    }
                    // Rejects a lot that already appears on an item of any package of this work
                    // order line, so a lot cannot generate packages twice.
                    if (WorkOrder.WorkOrderLine.Packages.Any(p => p.Items.Any(it => BomLines.Any(bld => it.LotShortcut == bld.ChoosedStock.Shortcut))))
                        result.AddError("Dla wskazanych partii nastawów zostały już wygenerowne partie produktu");
                    break;
                case LastStepNo:
                    break;
                default:
                    result = base.Valid();
                    break;
            }
            return result;
        }

        private void ValidFeatures(Result result)
        {
            // These features are divisors in CreatePackages (palletQty and PcsPerBox), so zeros
            // are rejected here. An alternative BOM is sized by layers, otherwise sizing is by
            // boxes.
            if (IsAlternativeBom)
            {
                if (PcsPerLayer == 0)
                    result.AddError(
                        $"Nie wypełniona cecha '{ PcsPerLayerFDef.Shortcut }' indeksu '{ Item.Shortcut }'.");
                if (LayerPerPallet == 0)
                    result.AddError(
                        $"Nie wypełniona cecha '{ LayerPerPalletFDef.Shortcut }' indeksu '{ Item.Shortcut }'.");
                return;
            }
            if (PcsPerBox == 0)
                result.AddError(
                    $"Nie wypełniona cecha '{ PcsPerBoxFDef.Shortcut }' indeksu '{ Item.Shortcut }'.");
            if (BoxPerPallet == 0)
                result.AddError(
                    $"Nie wypełniona cecha '{ BoxPerPalletFDef.Shortcut }' indeksu '{ Item.Shortcut }'.");
        }

        public override void MoveNext()
        {
            IsValid = Valid().Succeed;
            if (CurrentStep != LastStepNo && IsValid)
                CurrentStep++;
        }

        public Result CreatePackages()
        {
            var result = new Result();

            // The leading line is the first flagged by the bl_nastaw_wiodacy feature, otherwise
            // the first line in BomLines order.
            var bomLine = BomLines.FirstOrDefault(bl => bl.BomLine.Features[UseToGenLotFDef].GetValue<bool>())
                          ?? BomLines.FirstOrDefault();

            var lotNumber = GetLotNumber(bomLine.ChoosedStock.Shortcut, result);

            // For an alternative BOM this is a piece count; otherwise it is boxes, e.g. 1000
            // pieces / 20 per box = 50.
            var quantityPerPallet = IsAlternativeBom ? MaxProductQty : (decimal)MaxProductQty / PcsPerBox;

            var palletQty = IsAlternativeBom ? PcsPerLayer * LayerPerPallet : BoxPerPallet;

            // Example: 50 boxes with BoxPerPallet 12 gives ceil(4.17) = 5, plus 1, so 6 packages.
            var packageQty = Math.Ceiling(quantityPerPallet / palletQty) + PalletForOverproduction;
            for (var i = 0; i < packageQty; i++)
            {
                var package = new Package(PackageType.Box)
                {
                    Shortcut = $"{lotNumber}{(char)(65 + i)}",
                    WorkOrderLine = WorkOrder.WorkOrderLine,
                    Quantity = Math.Min(quantityPerPallet <= 0 ? palletQty : quantityPerPallet, palletQty)
                };
                foreach (var line in BomLines)
                {
                    var item = new PackageItem
                    {
                        Article = line.BomLine.Item.Article,
                        LotShortcut = line.ChoosedStock.Shortcut,
                        Quantity = line.ChoosedStock.AvaliableQty
                    };
                    // Only the item coming from the leading line is marked as used to generate the
                    // lot.
                    item.Features[UsedToGenLotFDef].Value = line.BomLineId == bomLine.BomLineId;
                    package.Items.Add(item);
                }
                quantityPerPallet -= palletQty;
                // A failed save is appended to the result, but the loop goes on creating the
                // remaining packages.
                result.Append(package.Save());
            }
            //czyszczenie ile do wydania
            if (result.Succeed)
                foreach (var bom in BomLines.SelectMany(bl => bl.Stocks))
                    bom.TakenQty = 0;
            return result;
        }
    }
}
