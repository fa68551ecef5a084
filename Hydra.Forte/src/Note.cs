/*
 * Maps a text note attached to an object, identified by the pair of base kind and parent id.
 * GetNote checks the cache first and otherwise calls GetOrCreate with the same pair.
 */
namespace Hydra.Forte
{
    using System;
    using global::Forte.Api;
    using Worm;
    using System.Linq.Expressions;

    [DbTable("HM.NT", "typ=0", TableFlags.TempStorageFake | TableFlags.LocalStorage)]
    public class Note : DbObject<Note>
    {
        [DbField("opis", Int32.MaxValue)]
        public string Text { get; set; }

        [DbField("baza")]
        HmBase _base;
        [DbField("super")]
        int _parentId;

        public static Note GetNote(HmBase baseNumber, int objectId)
        {
            // The second lambda compares the enum as an int, and the explicit Expression cast
            // selects the expression overload of GetOrCreate.
            return GetCached((Note note) => note._base == baseNumber && note._parentId == objectId) ?? GetOrCreate((Expression<Func<Note, bool>>)(note => (int)note._base == (int)baseNumber && note._parentId == objectId));
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
