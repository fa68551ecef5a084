/*
 * Summary kind for a column: None, Sum or Count, values 0–2.
 */
namespace Logistyka.Web.ViewModel
{
    public enum ColumnSummary
    {
        None = 0,
        Sum = 1,
        Count = 2
    }
}
