/*
 * Maps TabeleKursowe rows and exposes one particular table, Nbp, found by a fixed Guid.
 */
namespace Hydra.Enova
{
    #region Using Directives

    using System;

    using Worm;

    #endregion

    [DbTable("TabeleKursowe", TableFlags.ReadOnly | TableFlags.Preload)]
    public sealed class RateTable : EnovaObject<RateTable>
    {
        #region Static Fields

        private static readonly Guid NbpGuid = new Guid("00000000-0004-0002-0001-000000000000");
        
        private static RateTable _nbp;

        #endregion

        #region Public Properties

        [DbFieldAttribute]
        public Guid Guid { get; set; }

        [DbFieldAttribute("Nazwa")]
        public string Name { get; set; }

        /// <summary>
        /// Looked up once and kept in a static field; a null result is looked up again on the next
        /// read.
        /// </summary>
        public static RateTable Nbp
        {
            get
            {
                return _nbp ?? (_nbp = DbObject<RateTable>.Get(rt => rt.Guid == NbpGuid));
            }
        }

        #endregion
    }
}
