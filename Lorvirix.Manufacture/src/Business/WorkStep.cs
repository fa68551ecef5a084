/*
 * Two work steps, GetLabels and Execute, with fixed numeric values 0 and 1.
 */
namespace Lorvirix.Manufacture.Business
{
    public enum WorkStep
    {
        GetLabels = 0,
        Execute = 1
    }
}
