/*
 * Maps Opiekunowie rows linking an operator to a contractor with an active flag. Lookups in either
 * direction consider active links only.
 */
namespace Hydra.Enova
{
    #region Using Directives

    using System;
    using System.Linq.Expressions;

    using Hydra.Core;

    using Worm;

    #endregion

    [DbTable("Opiekunowie", TableFlags.ReadOnly | TableFlags.Preload)]
    public class Patron : DbObject<Patron>
    {
        #region Fields

        private Operator _operator;

        #endregion

        #region Public Properties

        [DbFieldAttribute("Kontrahent")]
        public int ContractorId { get; set; }

        [DbFieldAttribute("Operator")]
        public int OperatorId { get; set; }

        [DbFieldAttribute("Aktywny")]
        public bool IsActive { get; set; }

        public Operator Operator => this._operator ?? (this._operator = DbObject<Operator>.Get(this.OperatorId));

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Finds the contractor's active link; its Operator is then loaded lazily by OperatorId.
        /// </summary>
        public static Patron Get(IContractor contractor)
        {
            Expression<Func<Patron, bool>> exp = p => p.IsActive && p.ContractorId == contractor.Id;

            return DbObject<Patron>.Get(exp);
        }

        /// <summary>
        /// Runs two queries. The first reads only the contractor id column of the operator's active
        /// links, using the database name from the ContractorId mapping. The second loads the
        /// contractors whose Id is in that list.
        /// </summary>
        public static DbSet<Contractor> LoadContactors(Operator enovaOperator)
        {
            var ids = DbObject<Patron>.Where(p => p.OperatorId == enovaOperator.Id && p.IsActive).GetVector<int>(Adapter.GetFieldDef<int>(p => p.ContractorId).DbName);

            return DbObject<Contractor>.WhereIn<int>(c => c.Id, ids).Load();
        }

        #endregion
    }
}
