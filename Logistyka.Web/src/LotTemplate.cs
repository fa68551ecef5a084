/*
 * Produces a lot string for an issue, preferring Expression over Format and returning an empty
 * string when neither is set. The expression evaluator is built once from the first issue's
 * runtime type properties and reused, so later calls ignore changes to Expression or a different
 * issue type.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using Worm;
using Worm.Ui.Core;
using Logistyka.Web.Models.WorkInProgress;
using Logistyka.Web.ViewModel;
using TypedValue = Logistyka.Web.ViewModel.TypedValue;

namespace Logistyka.Web {
    public class LotTemplate {
        public string Format { get; set; }

        public string Expression { get; set; }
        
        public List<TypedValue> LotItems = new List<TypedValue>();

        UiExpressionEvaluator _lotEvaluator;

        internal bool IsSet {
            get { return IsFormatSet || IsExpressionSet; }
        }

        bool IsExpressionSet {
            get { return !string.IsNullOrEmpty(Expression); }
        }

        bool IsFormatSet {
            get { return !string.IsNullOrEmpty(Format); }
        }

        public string GetLot(Issue issue) {
            if (IsExpressionSet) {
                // A null evaluation or a non-string result yields an empty string.
                return GeLotEvaluator(issue)?.Evaluate(issue) as string ?? "";
            }
            if (IsFormatSet) {
                return TypeHelper.Format(issue, Format);
            }
            return "";
        }

        UiExpressionEvaluator GeLotEvaluator(Issue issue) {
            return _lotEvaluator ?? (_lotEvaluator = new UiExpressionEvaluator(TypeDescriptor.GetProperties(issue.GetType()), Expression));
        }
    }
}
