/*
 * Maps the "Projekty" table. Shortcut reads the full project number column. The Contractor
 * property is resolved lazily from ContractorId, and its setter keeps both in step. Load returns
 * only active projects of one contractor.
 */
using System.Linq.Expressions;
using Hydra.Core;
using Worm;

namespace Hydra.Enova
{
    [DbTable("Projekty", Flags = TableFlags.External | TableFlags.Cache)]
    public sealed class Project : NamedEnovaObject<Project>
    {
        private Contractor _contractor;

        [DbField("NumerPelny")]
        public override string Shortcut { get; set; }

        [DbField("Kontrahent", FieldFlags.Nullable)]
        public int? ContractorId { get; set; }

        [DbField("Opis")]
        public string Description { get; set; }

        [DbField("Cel")]
        public string Target { get; set; }

        [DbField("Aktywny")]

        public bool IsActive { get; set; }

        public Contractor Contractor
        {
            // The contractor is looked up once and cached. Assigning null stores NullId in
            // ContractorId.
            get => _contractor ?? (_contractor = Contractor.Get(ContractorId));
            set
            {
                _contractor = value;
                ContractorId = _contractor == null ? NullId : _contractor.Id;
            }
        }

        public static DbSet<Project> Load(IContractor contractor)
        {
            // contractor must not be null, since its Id is read to build the filter.
            return Where(p => p.IsActive && p.ContractorId == contractor.Id).Load();
        }

        public override string ToString()
        {
            return $"{Name} {Shortcut}";
        }
    }
}
