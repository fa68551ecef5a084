/*
 * Holds a two-step stocktaking entry for one lot: scan a location, then enter a counted quantity.
 * MoveNext validates the current step itself and advances only on valid input, stopping at step 3.
 * StepInfo and StepError give the prompt and error text for steps 1 and 2. Two static helpers read
 * state kept in cookies: counted quantities per ware and location, and the id of the current
 * document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Core;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Location = Lorvirix.Manufacture.Location.Location;
using Stock = Lorvirix.Manufacture.Location.Stock;

namespace Logistyka.Web.Models
{
    public sealed class StocktakingLocationData : StepData
    {
        public Location Location;
        public int Quantity;
        public ILot Lot;

        /// <summary>
        /// Lot and Location are filled with empty objects so the step checks can read them without
        /// null checks.
        /// </summary>
        public StocktakingLocationData()
        {
            Lot = new LotGroup();
            Location = new Location();
        }

        public StocktakingLocationData(ILot lot, int currentStep = 1)
            : base(currentStep)
        {
            Lot = lot;
            Location = new Location();
        }

        public StocktakingLocationData(ILot lot, Location location, int quantity, int currentStep)
            : this(lot, currentStep)
        {
            Location = location;
            Quantity = quantity;
        }

        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case 1:
                        return "Zeskanuj kod lokalizacji";
                    case 2:
                        return "Podaj ilość";
                    default:
                        return null;
                }
            }

        }

        /// <summary>
        /// Step 1 needs an existing (not new) location and step 2 a positive quantity, while any
        /// other step counts as valid; a valid step 1 goes to 2, step 2 to 3, and step 3 stays put.
        /// </summary>
        public override void MoveNext()
        {
            switch (CurrentStep)
            {
                case 1:
                    IsValid = !Location.IsNew;
                    break;
                case 2:
                    IsValid = Quantity > 0;
                    break;
                default:
                    IsValid = true;
                    break;
            }

            if (CurrentStep != 3 && IsValid)
            {
                CurrentStep++;
            }
        }

        public override string StepError
        {
            get
            {
                switch (CurrentStep)
                {
                    case 1:
                        return "Błędny kod lokalizacji";
                    case 2:
                        // A zero or negative quantity gets the "must be greater than 0" message; a positive
                        // quantity gets the "not more than available" message.
                        return Quantity > 0 ? $"Ilość musi być nie większa niż ilość dostępna" : $"Ilość musi być większa od 0";
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Turns each cookie named Lot[ware].Location[id].NewQuantity into a Stock with that ware,
        /// location id and the cookie's value as Quantity; e.g. Lot[X].Location[7].NewQuantity with
        /// value 3 yields ware X, location 7, quantity 3.
        /// </summary>
        public static IEnumerable<Stock> CookieStocks
        {
            get
            {
                return from match in CookieHelper.GetMatches("Lot[", $@"Lot\[(?<ware>.*)\].{nameof(Location)}\[(?<locationId>\w+)\].{nameof(Stock.NewQuantity)}")
                       let groups = match.Groups
                       let ware = groups["ware"].Value
                       let locationId = Convert.ToInt32(groups["locationId"].Value)
                       let quantity = CookieHelper.GetValue<double>(match.Value)
                       select new Stock { Ware = ware, LocationId = locationId, Quantity = quantity };
            }
        }

        /// <summary>
        /// Reads the document id from a cookie and loads the document anew on each access.
        /// </summary>
        public static HMDocument CurrentDocument
        {
            get
            {
                return HMDocument.Get(CookieHelper.GetValue<int>("Lot[CurrentDocumnetId]"));
            }
        }
    }
}
