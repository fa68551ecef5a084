/*
 * Adds a paint-process schedule to the machine's paint campaign, or removes a selected campaign
 * line. Save checks that the schedule's routing line is the configured paint process. It treats
 * the sales order as internal when its document definition shortcut is listed in settings, then
 * runs Validate and adds the planned quantity only on success. For internal orders it fills any
 * empty paint, activator and thinner items on the campaign from the work-order line's ingredients,
 * saving the campaign only if it changed. Validate checks internal orders only.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using Hydra.Enova;
using Lorvirix.Priroren;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Lorvirix.Manufacture.Location;
using Worm;
using Logistyka.Web.Extensions;

namespace Logistyka.Web.Models.Campaign
{
    public class AddLine : CampaignBase
    {
        /// <summary>
        /// Loaded lazily from ScheduleId; the private setter keeps ScheduleId in step with the
        /// cached object.
        /// </summary>
        private Schedule _schedule;
        public int? ScheduleId { get; set; }
        public int? SelectedPaintLineId { get; set; }
        public Schedule Schedule
        {
            get { return _schedule ?? (_schedule = DbObject<Schedule>.Get(ScheduleId)); }
            private set
            {
                _schedule = value;
                ScheduleId = _schedule?.Id;
            }
        }

        public Result Save()
        {
            var result = new Result();
            var paintProcessShortcut = Settings.Instance.PaintProcessShortcut;
            var schedule = Schedule;
            // Returns before any validation when the schedule belongs to a different process.
            if (schedule.RoutingLine.Shortcut != paintProcessShortcut)
                return result.AddError("Harmonogram nie jest dla procesu " + paintProcessShortcut);
            var wol = schedule.WorkOrderLine;
            var sol = wol.SalesOrderLine;
            var isInternal = Settings.Instance.InternalOrderDefs.Contains(sol.MainDocument.DocumentDef.Shortcut);
            // Validate's errors are merged, so Succeed below reflects both.
            result += Validate(sol, isInternal);
            if (result.Succeed)
            {
                var campaign = PaintCampaign.GetOrCreate(Machine);
                result.Append(campaign.AddLine(
                    schedule,
                    isInternal,
                    (int)schedule.PlanQty));

                // Checked again because campaign.AddLine can add errors.
                if (result.Succeed && isInternal)
                {
                    var wolMaterial = PaintCampaign.GetIngredient("Farba", wol);
                    // Campaign items already set are never overwritten; Validate has already
                    // required this line's ingredients to match them.
                    if (campaign.PaintItem == null && wolMaterial != null)
                    {
                        campaign.PaintItem = wolMaterial.Item;
                    }
                    var wolActivator = PaintCampaign.GetIngredient("Utwardzacz", wol);
                    if (campaign.ActivatorItem == null && wolActivator != null)
                    {
                        campaign.ActivatorItem = wolActivator.Item;
                    }
                    var wolThinner = PaintCampaign.GetIngredient("Rozcieńczalnik", wol);
                    if (campaign.ThinnerItem == null && wolThinner != null)
                    {
                        campaign.ThinnerItem = wolThinner.Item;
                    }
                    if (campaign.IsChanged)
                    {
                        campaign.Save();
                    }
                }
            }
            // Clearing Schedule also clears ScheduleId, so a later access loads afresh.
            Schedule = null;
            return result;
        }

        /// <summary>
        /// Gathers every failing check instead of stopping at the first, except the duplicate-line
        /// check, which returns at once. External orders pass with no checks.
        /// </summary>
        private static Result Validate(SalesOrderLine salesOrderLine, bool isInternal)
        {
            var result = new Result();
            var wol = salesOrderLine.WorkOrderLine;
            var campaign = PaintCampaign.GetOrCreate(Machine);
            if (isInternal)
            {
                // A line counts as a duplicate only while its campaign line is not done.
                if (campaign.NotIssuedLines.Any(l => l.WorkOrderLine == wol && !l.IsDone))
                    return result.AddError("Pozycja została już dodana do kampanii");

                var material = PaintCampaign.GetIngredient("Farba", wol);
                if (material == null)
                    result.AddError("Brak farby w strukturze pozycji zlecenia " + wol.BOM.Shortcut);
                var activator = PaintCampaign.GetIngredient("Utwardzacz", wol);
                if (activator == null)
                    result.AddError("Brak aktywatora w strukturze pozycji zlecenia " + wol.BOM.Shortcut);
                var thinner = PaintCampaign.GetIngredient("Rozcieńczalnik", wol);
                if (thinner == null)
                    result.AddError("Brak rozcieńczalnika w strukturze pozycji zlecenia " + wol.BOM.Shortcut);

                // The glass input is the first input BOM line whose article has a non-empty
                // RodzajSzkła feature value.
                var stock = wol.BOM.ItemLines.FirstOrDefault(it =>
                    it.Input && !string.IsNullOrEmpty((string)(it.Item.Article.NativeFeatures["RodzajSzkła"].Value ?? string.Empty))
                );
                if (stock == null)
                {
                    result.AddError("Brak szkła w strukturze pozycji zlecenia " + wol.BOM.Shortcut);
                }
                else
                {
                    //Weryfikacja czy szkło w strukturze zlecenia zgadza się ze szkłem w lokalizacji
                    var location = LoadSheet.Location;
                    var caseStock = location.StocksCommand.Get();
                    // Checked only when the machine location already holds stock; an empty
                    // location accepts any glass.
                    if (caseStock != null && caseStock.GetMaterial().Id != stock.Item.ArticleId)
                    {
                        result.AddError($"Lokalizacja {location.Shortcut} zawiera {caseStock.GetMaterial()} w strukturze {stock.Shortcut}");
                    }
                }


                var output = wol.BOM.ItemLines.FirstOrDefault(it => it.Output);
                if (output == null)
                    result.AddError("Brak składnika wyjściowego w strukturze '" + wol.BOM.Shortcut + "' zlecenia '" + wol.WorkOrder.Shortcut + "'");
                // Guarded by Succeed, which also skips it when output is null, since that case has
                // just added an error.
                if (result.Succeed && string.IsNullOrWhiteSpace(output.Item.Article.Barcode))
                    result.AddError("Niewypełniony kod kreskowy dla " + output.Item.Article.Shortcut);

                var campaignMaterial = campaign.PaintItem;
                // Skipped when either side is missing, so the first internal line sets the
                // campaign's paint and later lines must match it; activator and thinner follow the
                // same rule.
                if (material != null && campaignMaterial != null && campaignMaterial !=
                material.Item)
                    result.AddError("Farba z struktury pozycji zlecenia " + material.Shortcut + " niezgodna z wcześniej dodaną " +
                campaignMaterial.Shortcut);

                var campaignActivator = campaign.ActivatorItem;
                if (activator != null && campaignActivator != null && campaignActivator != activator.Item)
                    result.AddError(
                    $"Aktywator z struktury pozycji zlecenia {activator} niezgodny z wcześniej dodanym {campaignActivator}");

                var campaignThinner = campaign.ThinnerItem;
                if (thinner != null && campaignThinner != null && campaignThinner != thinner.Item)
                    result.AddError(
                    $"Rozcieńczalnik z struktury pozycji zlecenia {thinner} niezgodny z wcześniej dodanym {campaignThinner}");

            }

            return result;
        }

        /// <summary>
        /// With no selection a new Result is returned without touching the campaign.
        /// </summary>
        public Result RemoveSelected()
        {
            if (!SelectedPaintLineId.HasValue)
                return new Result();
            return Campaign.RemoveLine(SelectedPaintLineId.Value);
        }
    }

}
