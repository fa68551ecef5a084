/*
 * Declares read access to features by shortcut or definition, a way to list definitions, and a
 * provider of such a set.
 */
using System.Collections.Generic;

namespace Worm.Features
{
    public interface INativeFeatures
    {
        IFeatureSet NativeFeatures { get; }
    }

    public interface IFeatureSet : IDbSet, IEnumerable<IFeature>
    {
        IFeature this[string shortcut] { get; }
        IFeature this[IFeatureDef definition] { get; }
        IEnumerable<IFeatureDef> GetDefinitions();
    }
}
