/*
 * Maps a document definition row with its character, active flag, numeric type, name and
 * description, and exposes the series rows that point back to it. The interface sees the type as
 * an int while storage holds a short. Series runs its query once and keeps the result.
 */
namespace Hydra.Forte
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::Forte.Api;
    using Hydra.Core;
    using Worm;

    [DbTable("HM.TD", TableFlags.TempStorageFake | TableFlags.LocalStorage)]
    public class DocumentDef : HmObject<DocumentDef>, IDocumentDef
    {
        [DbField("charakter")]
        public DocCharacter Character { get; set; }

        [DbField("aktywny")]
        public bool IsActive { get; set; }

        [DbField("typ")]
        public short Type { get; set; }

        int IDocumentDef.Type
        {
            get { return Type; }
            // The cast narrows the value to short, so only values in the short range round-trip
            // unchanged.
            set { Type = (short)value; }
        }

        [DbField("nazwa")]
        public string Name { get; set; }

        [DbField("opis")]
        public string Description { get; set; }

        DbSet<DocumentSeriesDef> _series;
        public IEnumerable<DocumentSeriesDef> Series
        {
            get
            {
                // Loaded on first read and cached in the field, so series added later are not seen
                // by this instance.
                return _series ?? (_series = DbObject<DocumentSeriesDef>.Where(s => s.DocumentDefId == Id).Load());
            }
        }
    }
}
