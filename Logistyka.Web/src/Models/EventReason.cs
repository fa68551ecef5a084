/*
 * A downtime reason entry that wraps a production Event, with its quantity shown as idle time in
 * minutes.
 */
using System.ComponentModel.DataAnnotations;
using Logistyka.Web.ViewModel;
using Lorvirix.Manufacture.Business;

namespace Logistyka.Web.Models
{
    public class EventReason : SubItem
    {
        private const string EventUm = "min";

        public EventReason()
        {
        }

        private EventReason(Event ev, string um) : base(ev.Id, ev.Name)
        {
            Um = um;
            Shortcut = ev.Shortcut;
        }

        [Display(Name = "Czas przestoju")]
        public override decimal? Quantity { get; set; }

        /// <summary>
        /// Fetches or creates the Event for the id, and the unit is always minutes.
        /// </summary>
        public static EventReason Create(int evId) => new EventReason(Event.GetOrCreate(evId), EventUm);
    }
}
