/*
 * Negated list-membership filter that differs from InFilter only in its display name and its "NOT
 * IN" operator.
 */
using System.ComponentModel;

namespace Worm.Ui.Core
{
    [Description("Nie należy")]
    public class NotInFilter : InFilterBase
    {
        public NotInFilter(string arguments, UiFilter uiFilter): base(arguments, uiFilter) {
        }

        public override string OperatorName => "nie należy";
        public override string SqlOperator => "NOT IN";
    }
}
