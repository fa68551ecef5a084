using System;
using Worm;

namespace Hydra.Enova
{
    /// <summary>
    /// Operator enovy (tabela Operators).
    /// </summary>
    [DbTable("Operators", Flags = TableFlags.Caching)]
    public sealed class Operator : DbObject<Operator>
    {
        [DbField("Guid")]
        public Guid Guid { get; set; }

        [DbField("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Konto Windows operatora zaufanego.
        /// </summary>
        [DbField("Trusted")]
        public string Trusted { get; set; }

        [DbField("Locked")]
        public bool Locked { get; set; }

        private Entitle _entitle;

        /// <summary>
        /// Uprawnienia (role) operatora.
        /// </summary>
        public Entitle Entitle => _entitle ?? (_entitle = Entitle.GetOrCreate(Guid));

        public override string ToString() => Name;
    }
}
