/*
 * Maps cached VAT rate rows limited to base 2 and type 20, exposing the stored double rate as a
 * decimal Percent and the code as its text.
 */
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Definicja stawki vat.
    /// </summary>
    [DbTable("HM.XT", "(XT.baza = 2) AND (XT.typ = 20)", TableFlags.Cached)]
    public class VatDef : DbObject<VatDef>, IVatDef
    {
        [DbField("wartosc")]
        private double _percent;

        [DbField("kod")]
        public string Shortcut { get; set; }

        public decimal Percent
        {
            // Each read or write converts between decimal and the stored double field.
            get { return (decimal) _percent; }
            set { _percent = (double) value; }
        }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
