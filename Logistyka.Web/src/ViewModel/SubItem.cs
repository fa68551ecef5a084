namespace Logistyka.Web.ViewModel
{
    /// <summary>
    /// Line of a SubList: an id, a name, a shortcut and an optional quantity in its unit.
    /// </summary>
    public class SubItem : ISubItem
    {
        public SubItem()
        {
        }

        public SubItem(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Shortcut { get; set; }
        public virtual decimal? Quantity { get; set; }
        public string Um { get; set; }

        /// <summary>
        /// The name, followed by the quantity and unit when a quantity is set, e.g. "Rysa 2 szt".
        /// </summary>
        public override string ToString()
        {
            return Quantity.HasValue ? string.Format("{0} {1:0.###} {2}", Name, Quantity, Um).TrimEnd() : Name;
        }
    }
}
