/*
 * Maps a VAT rate definition row to its code and percentage for the IVatDef interface, and shows
 * the code as its text.
 */
using Worm;
using Hydra.Core;

namespace Hydra.Enova
{
    [DbTable("DefStawekVat", TableFlags.HasSQLId | TableFlags.VirtualFolders)]
    public sealed class VatDef : EnovaObject<VatDef>, IVatDef
    {
        [DbField("Kod")]
        public string Shortcut { get; set; }
        
        [DbField("StawkaProcent")]
        public decimal Percent { get; set; }
        
        public override string ToString() => Shortcut;
    }
}
