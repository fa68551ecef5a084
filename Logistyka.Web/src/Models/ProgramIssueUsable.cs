/*
 * Maps a database record keyed by an issue id, with no other fields of its own.
 */
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;
using Worm.Authentication;

namespace Logistyka.Web.Models
{
    public class ProgramIssueUsable: DbObject<ProgramIssueUsable>
    {

        [DbField(FieldFlags.KeyField)]
        public int IssueId { get; set; }
    }
}
