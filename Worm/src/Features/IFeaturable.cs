/*
 * Marks a database object that exposes its own set of features.
 */
using System.Linq.Expressions;


namespace Worm.Features
{
    public interface IFeaturable
        : IDbObject
    {
        FeatureSet Features { get; }
    }
}
