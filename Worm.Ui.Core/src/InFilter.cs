/*
 * List-membership filter that supplies only its display name and the "IN" operator. All other
 * behaviour comes from InFilterBase.
 */
using System.ComponentModel;

namespace Worm.Ui.Core
{
    [Description("Należy")]
    public class InFilter : InFilterBase
    {
        public InFilter(string arguments, UiFilter uiFilter): base(arguments, uiFilter) {
        }

        public override string OperatorName
        {
            get { return "należy"; }
        }

        public override string SqlOperator
        {
            get { return "IN"; }
        }
    }
}
