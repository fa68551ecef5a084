/*
 * Concrete element type that adds nothing to StElementBase's mapping and query.
 */
namespace Hydra.Forte
{
    public class StElement : StElementBase<StElement>
    {
    }
}
