/*
 * Links a document to another record through the host's zwiazkiInne call and reports the outcome
 * as a Result.
 */
namespace Forte.Api
{
    using Worm;
    public class CDocument: CHmObject
    {
        public Result CreateOtherRelation(HmBase relatedBase, int relatedId)
        {
            var res = new Result();
            var param = $"id1={Id} baza1={(int)BaseId} id2={relatedId} baza2={(int)relatedBase} wzajemny=1";
            // Any non-zero status counts as failure, and the full parameter string goes into the
            // error so the attempted link can be seen.
            if (_instance.zwiazkiInne.UtworzZwiazek(param) != 0)
            {
                res.AddError("Błąd przy tworzeniu związku typu INNE:" + param);
            }
            return res;
        }
    }
}
