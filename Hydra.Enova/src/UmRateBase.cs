/*
 * Base for unit conversion rows that store a Numerator/Denominator fraction between a base unit
 * and a calculated unit. Both units are fetched lazily through GetOrCreate and cached.
 */
namespace Hydra.Enova
{
    #region Using Directives

    using Worm;

    #endregion

    public abstract class UmRateBase<T> : EnovaObject<T>
    where T : UmRateBase<T>, new()
    {
        #region Fields

        private UnitOfMeasure _calculatedUm;

        private UnitOfMeasure _baseUm;

        #endregion

        #region Public Properties

        [DbFieldAttribute("Wyliczana")]
        public int CalculatedUmId { get; set; }

        [DbFieldAttribute("Bazowa")]
        public int BaseUmId { get; set; }

        [DbFieldAttribute("WspolczynnikNum")]
        public int Numerator { get; set; }

        [DbFieldAttribute("WspolczynnikDen")]
        public int Denominator { get; set; }

        [DbForeignKeyAttribute("Wyliczana")]
        public UnitOfMeasure CalculatedUm => this._calculatedUm ?? (this._calculatedUm = DbObject<UnitOfMeasure>.GetOrCreate(this.CalculatedUmId));

        [DbForeignKeyAttribute("Bazowa")]
        public UnitOfMeasure BaseUm => this._baseUm ?? (this._baseUm = DbObject<UnitOfMeasure>.GetOrCreate(this.BaseUmId));

        /// <summary>
        /// Returns zero instead of dividing when Denominator is zero or negative; e.g. 3/2 gives
        /// 1.5.
        /// </summary>
        public decimal Rate => this.Denominator <= 0 ? decimal.Zero : this.Numerator / (decimal)this.Denominator;

        /// <summary>
        /// Same guard on Numerator; e.g. 3/2 gives 2/3, about 0.6667.
        /// </summary>
        public decimal RateInverse => this.Numerator <= 0 ? decimal.Zero : this.Denominator / (decimal)this.Numerator;

        public string RateFraction => $"{this.Numerator}/{this.Denominator}";

        /// <summary>
        /// E.g. calculated unit X, base unit Y and fraction 3/2 give "X=3/2*Y".
        /// </summary>
        public string Formula => $"{this.CalculatedUm.Shortcut}={this.Numerator}/{this.Denominator}*{this.BaseUm.Shortcut}";

        #endregion
    }
}
