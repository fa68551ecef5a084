/*
 * Exposes the BOM line that allocation currently works on.
 */
namespace Logistyka.Web.Models
{
    public interface IAllocate
    {
        IBomLine CurrentLine { get; }
    }
}
