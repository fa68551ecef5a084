/*
 * Registers the tables for products and their stored installers in the module's adapter list.
 */
using System.Collections.Generic;
using Worm.Ui.Core.Product;

namespace Worm.Ui.Core.Modules
{
    public class ProductModule : WormModule
    {
		public override IEnumerable<TableAdapter> RegisteredAdapters
		{
			get
			{
				yield return Product.Product.Adapter;    
                yield return Product.ProductSetup.Adapter;
			}
		}


    }
}
