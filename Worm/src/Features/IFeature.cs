/*
 * Gives untyped read and write access to a feature's value.
 */
namespace Worm.Features
{
    public interface IFeature
    {
        object Value { get; set; }
    }
}
