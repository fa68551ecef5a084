/*
 * Reads countries as elements, restricted by element kind through the table filter's subquery.
 */
using Worm;

namespace Hydra.Forte
{
    [DbTable("SSCommon.STElements", "ElementKindId = (SELECT ElementKindId FROM SSCommon.STElementKinds WHERE Shortcut = 'Kraje')", TableFlags.IncludeDepending)]
    public class Country : StElementBase<Country>
    {
    }
}
