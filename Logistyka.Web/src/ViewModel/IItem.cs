/*
 * Basic item with a settable integer id and name.
 */
namespace Logistyka.Web.ViewModel
{
    public interface IItem
    {
        int Id { get; set; }
        string Name { get; set; }
    }
}
