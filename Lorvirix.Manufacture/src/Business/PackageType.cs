/*
 * Package kinds; Package.Type holds one, and Box (zero) is the default.
 */
namespace Lorvirix.Manufacture.Business
{
    public enum PackageType
    {
        Box = 0,
        Pallet = 1
    }
}
