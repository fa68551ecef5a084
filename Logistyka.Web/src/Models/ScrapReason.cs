/*
 * A scrap reason entry that wraps a ScrapLine and carries its id, name, shortcut and the entered
 * quantity.
 */
using System.ComponentModel.DataAnnotations;
using Logistyka.Web.ViewModel;
using Lorvirix.Manufacture.Business;

namespace Logistyka.Web.Models
{
    public class ScrapReason : SubItem
    {
        public ScrapReason()
        {
        }

        private ScrapReason(ScrapLine scrapLine, string um) : base(scrapLine.Id, scrapLine.Name)
        {
            Um = um;
            Shortcut = scrapLine.Shortcut;
        }

        [Display(Name = "Ilość")] 
        public override decimal? Quantity { get; set; }

        /// <summary>
        /// Fetches or creates the ScrapLine by id. Unlike event reasons, the unit is supplied by
        /// the caller.
        /// </summary>
        public static ScrapReason Create(int scrapId, string um) => new ScrapReason(ScrapLine.GetOrCreate(scrapId), um);
    }
}
