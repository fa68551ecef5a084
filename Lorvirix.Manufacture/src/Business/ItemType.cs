/*
 * Kinds of item: input material, semiproduct or manufactured product.
 */
namespace Lorvirix.Manufacture.Business
{
    public enum ItemType
    {
        InputItem = 0,
        Semiproduct = 1,
        Manufacture = 2
    }
}
