/*
 * Permission codes with fixed numeric values, for manufacturer service and logistic settings.
 */
namespace Lorvirix.Manufacture.Business
{
    public enum Permission
    {
        ManufacturerService = 2014001,
        LogisticSettings = 2014002
    }
}
