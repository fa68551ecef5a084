/*
 * Holds exchange rates read from KursyWalut and converts amounts between currencies by passing
 * through PLN. GetLast returns the shared PlnRate for PLN. For any other currency it queries that
 * currency's rates in the RateTable.Nbp table, newest Date first. Calc turns the amount into PLN
 * with CalcFrom on the source rate, then into the target currency with CalcTo on the target rate.
 * If both definitions compare equal, it returns the amount unchanged. CurrencyDef and PlnRate are
 * filled on first read and then cached.
 */
namespace Hydra.Enova
{
    #region Using Directives

    using System;
    using System.Linq.Expressions;

    using Hydra.Core;

    using Worm;

    #endregion

    [DbTable("KursyWalut", TableFlags.ReadOnly | TableFlags.Preload)]
    public sealed class CurrencyRate : EnovaObject<CurrencyRate>
    {
        #region Fields

        private CurrencyDef _currencyDef;

        private static CurrencyRate _plnRate;
        
        #endregion

        #region Constructors and Destructors

        public CurrencyRate()
        {
        }

        /// <summary>
        /// Builds a rate without the database, used for PlnRate; Multiples 1 makes RealRate equal
        /// the given rate.
        /// </summary>
        private CurrencyRate(CurrencyDef def, double rate)
        {
            this.Multiples = 1;
            this.CurrencyDef = def;
            this.Rate = this.PurchaseRate = rate;
        }

        #endregion

        #region Public Properties

        [DbFieldAttribute("Tabela")]
        public int RateTableId { get; set; }

        [DbFieldAttribute("Waluta")]
        public int CurrencyDefId { get; set; }

        [DbFieldAttribute("Data")]
        public DateTime Date { get; set; }

        [DbFieldAttribute("Krotnosc")]
        public int Multiples { get; set; }

        [DbFieldAttribute("Kurs")]
        public double Rate { get; set; }

        [DbFieldAttribute("KursZakupu")]
        public double PurchaseRate { get; set; }

        [DbFieldAttribute("NumerTabeli")]
        public string TableNumber { get; set; }

        /// <summary>
        /// Rate per single unit, e.g. Rate 400 with Multiples 100 gives 4.
        /// </summary>
        public double RealRate => this.Rate / this.Multiples;

        public CurrencyDef CurrencyDef
        {
            get
            {
                return this._currencyDef
                       ?? (this._currencyDef = DbObject<CurrencyDef>.Get(this.CurrencyDefId));
            }

            // Keeps CurrencyDefId in step with the object, storing DbObject.ZeroId for null.
            set
            {
                this._currencyDef = value;
                this.CurrencyDefId = (object)value == null ? DbObject.ZeroId : value.Id;
            }
        }

        public static CurrencyRate PlnRate => _plnRate ?? (_plnRate = new CurrencyRate(CurrencyDef.Pln, 1.0));

        #endregion

        #region Public Methods and Operators

        public static CurrencyRate GetLast(CurrencyDef currencyDef)
        {
            if(currencyDef.IsPln)
            {
                return PlnRate;
            }

            // Ids go into locals first so the expression captures plain values rather than reading
            // currencyDef and RateTable.Nbp inside it.
            var currencyDefId = currencyDef.Id;
            var nbpTableId = RateTable.Nbp.Id;

            Expression<Func<CurrencyRate, bool>> exp = r => r.RateTableId == nbpTableId && r.CurrencyDefId == currencyDefId;

            Expression<Func<CurrencyRate, DateTime>> order = r => r.Date;

            return DbObject<CurrencyRate>.Where(exp).OrderByDesc(order).Get();
        }

        public double CalcFrom(double amout)
        {
            return (amout * this.Rate) / this.Multiples;
        }

        public double CalcTo(double amount)
        {
            return (amount * this.Multiples) / this.Rate;
        }

        /// <summary>
        /// E.g. 100 at source Rate 4.2, Multiples 1 gives 420 PLN, and target Rate 280, Multiples
        /// 100 turns that into 420*100/280 = 150.
        /// </summary>
        public static CurrencyValue Calc(double amout, CurrencyDef soruceDef, CurrencyDef targetDef)
        {
            if(soruceDef == targetDef)
            {
                return new CurrencyValue(amout, soruceDef.Shortcut);
            }

            var s = GetLast(soruceDef);
            var t = GetLast(targetDef);

            var plnValue = s.CalcFrom(amout);

            return new CurrencyValue(t.CalcTo(plnValue), targetDef.Shortcut);
        }
        #endregion
    }
}
