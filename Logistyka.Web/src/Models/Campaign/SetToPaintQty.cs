/*
 * Edits the target quantity: NewToPaintQty shows the stored ToPaintQty until the form sets it, and
 * Save writes it back to the machine's user data.
 */
namespace Logistyka.Web.Models.Campaign
{
    using System.ComponentModel.DataAnnotations;

    public sealed class SetToPaintQty : CampaignBase
    {
        private int? _newToPaintQty;

        [Display(Name = "Ilość docelowa")]
        public int NewToPaintQty { get => this._newToPaintQty ?? this.ToPaintQty; set => this._newToPaintQty = value;}

        public void Save()
        {
            this.ToPaintQty = this.NewToPaintQty;
        }
    }
}
