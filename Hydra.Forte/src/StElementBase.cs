/*
 * Base class for types read from the element table, where the custom query returns the ElementId
 * column as Id. Subclasses narrow the rows with their own table filters, as Country does by kind.
 * Attribute lookups use ElementId, and the element kind is loaded lazily from ElementKindId.
 */
using Worm;

namespace Hydra.Forte
{
    [DbTable("SSCommon.STElements", TableFlags.IncludeDepending)]
    [DbCustomQuery(QueryType.Select, "SELECT {0} ElementId AS Id, Guid, AccountNo, ElementId, Shortcut, ElementKindId FROM SSCommon.STElements {1}")]
    public abstract class StElementBase<T> : StObject<T> where T : StElementBase<T>, new()
    {
        StElementKind _elementKind;
        /// <summary>
        /// This field is read-only in the mapping and is selected under its own name as well as
        /// under Id, so after a load both properties hold the same value.
        /// </summary>
        [DbField(FieldFlags.Readonly)] public int ElementId { get; set; }
        [DbField] public override int Id { get; set; }
        [DbField] public string AccountNo { get; set; }
        [DbField] public int ElementKindId { get; set; }

        public StElementKind ElementKind
        {
            get { return _elementKind ?? (_elementKind = StElementKind.Get(ElementKindId)); }
        }

        public string GetAttributeValue(string name)
        {
            // Returns null when the element has no attribute with that name.
            return StElementAttr.Get(ElementId, name)?.Value;
        }
    }
}
