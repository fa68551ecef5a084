/*
 * One database row per stored installer; Content holds the whole file's bytes.
 */
using Worm.Scripting;

namespace Worm.Ui.Core.Product
{
    [DbTable("Lorvirix.Setup")]
    [InvisibleInBusinessObjectList]
    public class ProductSetup : DbObject<ProductSetup>
    {

        [DbField(int.MaxValue)]
        public byte[] Content { get; set; }
        
    }
}
