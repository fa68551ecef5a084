/*
 * Reads named string attributes of elements. Every row is given Id 1, so an attribute is found by
 * element id and name rather than by Id. Values are mapped with a length of up to 1024 characters.
 */
using Worm;

namespace Hydra.Forte
{
    [DbTable("SSCommon.STElementExAttributes", TableFlags.IncludeDepending)]
    [DbCustomQuery(QueryType.Select, "SELECT{0} 1 AS Id, Name, StringValue, ElementId FROM SSCommon.STElementExAttributes {1}")]
    internal class StElementAttr : DbObject<StElementAttr>
    {
        [DbField] public int ElementId { get; set; }
        [DbField(50)] public string Name { get; set; }
        [DbField("StringValue", 1024)] public string Value { get; set; }

        public static StElementAttr Get(int elementId, string name)
        {
            // Returns the attribute matching both the element id and the name.
            return Get(ela => ela.ElementId == elementId && ela.Name == name);
        }
    }
}
