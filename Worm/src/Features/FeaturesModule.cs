/*
 * Lists the table adapters of feature definitions, features, dictionaries and dictionary items as
 * this module's registered adapters.
 */
using System.Collections.Generic;

namespace Worm.Features
{
    public class FeaturesModule: WormModule
    {
        public override IEnumerable<TableAdapter> RegisteredAdapters
        {
            get
            {
                yield return DbObject<FeatureDef>.Adapter;
                yield return DbObject<Feature>.Adapter;
                yield return DbObject<Dictionary>.Adapter;
                yield return DbObject<DictionaryItem>.Adapter;
            }
        }
    }
}
