/*
 * Holds a name, a number and a flag as plain properties.
 */
namespace Logistyka.Web.Models
{
    public class TestModel
    {
        public string Name { get; set; }

        public int Number { get; set; }

        public bool Bool { get; set; }
    }
}
