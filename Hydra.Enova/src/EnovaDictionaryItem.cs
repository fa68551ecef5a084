/*
 * Maps a dictionary element row to its symbol, its blocked flag and the id of its defining
 * dictionary, and resolves that dictionary object lazily from the id.
 */
using Worm;

namespace Hydra.Enova
{
    [DbTable("ElemSlownikow", TableFlags.HasSQLId | TableFlags.VirtualFolders)]
    public sealed class EnovaDictionaryItem : NamedEnovaObject<EnovaDictionaryItem>
    {
        [DbField("Symbol", 30)]
        public override string Shortcut { get; set; }
        
        [DbField("Zablokowany")]
        public bool IsBlocked { get; set; }

        [DbField("Definicja")]
        public int DictionaryId { get; set; }

        private EnovaDictionaryDef _dictionary;

        public EnovaDictionaryDef Dictionary
        {
            // The definition is fetched by DictionaryId through GetOrCreate on first read and then
            // cached, so assigning DictionaryId directly later does not refresh the cached object.
            get => _dictionary ?? (_dictionary = DbObject<EnovaDictionaryDef>.GetOrCreate(DictionaryId));
            set
            {
                // Assigning null stores ZeroId as the id and clears the link.
                DictionaryId = value != null ? value.Id : ZeroId;
                _dictionary = value;
            }
        }

        public override string ToString()
        {
            // For example, Shortcut "23" and Name "Standard" give "23 (Standard)".
            return Shortcut + " (" + Name + ")";
        }
    }
}
