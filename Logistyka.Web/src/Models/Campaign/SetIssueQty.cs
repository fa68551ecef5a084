/*
 * Form model for entering an issue, adding the produced and taken quantities to the campaign state
 * inherited from CampaignBase.
 */
namespace Logistyka.Web.Models.Campaign
{
    using System.ComponentModel.DataAnnotations;

    public class SetIssueQty : CampaignBase
    {
        [Display(Name = "Ilość wykonana")] public int GodQty { get; set; }

        [Display(Name = "Ilość pobrana")] public int TakenQty { get; set; }
    }
}
