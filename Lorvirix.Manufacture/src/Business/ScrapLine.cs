/*
 * Przyczyna braku (scrap reason) that can be registered with work.
 */
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("ScrapLine")]
    public class ScrapLine : ManufactureObject<ScrapLine>
    {
        [DbField(50, FieldFlags.Indexed)]
        public string Shortcut { get; set; }

        [DbField(255)]
        public string Name { get; set; }

        [DbField]
        public int WorkCenterId { get; set; }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
