/*
 * Contract for objects that keep revisions and exclude some fields from comparison.
 */
using System.Collections.Generic;

namespace Worm.Revisions
{
    public interface IRevisable : IDbObject
    {
        DbSet<Revision> Revisions { get; }
        IEnumerable<FieldDef> NonRevisableFields { get; }
    }
}
