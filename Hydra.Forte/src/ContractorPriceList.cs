/*
 * Links contractors to price lists through two private id columns, so callers can get the ids of
 * all price lists assigned to a contractor.
 */
using System.Collections.Generic;
using System.Linq;

using Hydra.Core;

using Worm;

namespace Hydra.Forte
{
    [DbTable("HM.KP", TableFlags.IncludeDepending)]
    public class ContractorPriceList : DbObject<ContractorPriceList>
    {
        [DbField("idpd")] int _contractorId;
        [DbField("idck")] int _priceListId;

        public static DbSet<ContractorPriceList> Load(IContractor contractor)
        {
            // The contractor must be non-null, because its Id is read inside the filter.
            return Where(cpl => cpl._contractorId == contractor.Id).Load();
        }

        public static IEnumerable<int> LoadPriceListIds(IContractor contractor)
        {
            // A price list linked twice to the same contractor yields its id twice, since Select
            // does not remove duplicates.
            return Load(contractor).Select(cpl => cpl._priceListId);
        }
    }
}
