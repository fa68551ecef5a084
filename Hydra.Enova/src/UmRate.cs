/*
 * Maps Przeliczniki unit conversion rows. Get finds the row converting baseUm to calculatedUm by
 * matching both units' Shortcut through the BaseUm and CalculatedUm foreign keys.
 */
namespace Hydra.Enova
{
    using System;
    using System.Linq.Expressions;

    using Worm;

    [DbTable("Przeliczniki", TableFlags.ReadOnly | TableFlags.Preload)]
    public sealed class UmRate : UmRateBase<UmRate>
    {
        #region Public Methods and Operators

        public static UmRate Get(string baseUm, string calculatedUm)
        {
            Expression<Func<UmRate, bool>> exp = umr => umr.BaseUm.Shortcut == baseUm && umr.CalculatedUm.Shortcut == calculatedUm;

            return DbObject<UmRate>.Get(exp);
        }

        #endregion
    }
}
