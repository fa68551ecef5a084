/*
 * Two-step wizard that asks for a paint campaign number, checks that the campaign exists and then
 * reaches the print step. The campaign is looked up lazily from CampaignNo through the Campaign
 * property, which Shifts also reads.
 */
using System.Collections.Generic;
using System.Linq;
using Worm;
using Worm.Features;
using Lorvirix.Priroren;

namespace Logistyka.Web.Models.Campaign
{
    public class PrintReport : StepData
    {
        public PrintReport()
        {
            // Starting with an unsaved campaign lets the getter's IsNew check run without a null
            // test.
            Campaign = new PaintCampaign();
        }

        private PaintCampaign _campaign;
        public const int CampaignStepNo = 1;
        public const int LastStepNo = 2;
        public PaintCampaign Campaign
        {
            // Only an unsaved cached campaign triggers a lookup, so a campaign once found stays
            // cached even if CampaignNo changes later.
            get => !_campaign.IsNew ? _campaign : (_campaign = PaintCampaign.Get(CampaignNo) ?? new PaintCampaign());
            set => _campaign = value;
        }

        public int CampaignNo { get; set; }
        public override string  StepInfo => CurrentStep != CampaignStepNo ? "Drukuj" : "Wprowadź nr kampanii";
        public override string  StepError => Valid().ToString();

        public IEnumerable<int> Shifts => Campaign.Lines.Where(l => l.Issue.HasValue).Select(l => l.Issue.Value).Distinct();

        public override void MoveNext()
        {
            IsValid = Valid().Succeed;
            if (IsValid && CurrentStep != LastStepNo)
                CurrentStep++;
        }

        private Result Valid()
        {
            var res = new Result();
            if (CurrentStep == CampaignStepNo && Campaign.IsNew)
                return res.AddError($"Nie znaleziono kampanii o numerze {CampaignNo}");
            return res;
        }
    }
}
