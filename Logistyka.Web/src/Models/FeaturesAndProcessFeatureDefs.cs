/*
 * Pairs a process feature definition id with a value and its value type, and loads the definition
 * object on first read and caches it.
 */
using Lorvirix.Manufacture.Business;

namespace Logistyka.Web.Models
{
    public class FeaturesAndProcessFeatureDefs
    {
        private ProcessFeatureDef _processFeatureDef;
        public ProcessFeatureDef ProcessFeatureDef
        {
            get { return _processFeatureDef ?? (_processFeatureDef = ProcessFeatureDef.Get(ProcessFeatureDefId)); }
            set { _processFeatureDef = value; }
        }
        public int? ProcessFeatureDefId { get; set; }
        public string Value { get; set; }
        public string ValueType { get; set; }
    }
}
