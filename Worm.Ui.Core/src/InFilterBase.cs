/*
 * Base for value-list filters: every argument is a list item, and the filter counts as valid even
 * with no items. Output is SqlOperator followed by the items in parentheses, quoted in Expression
 * and passed through GetSqlValue in SQL.
 */
using System.Linq;
using Worm.Provider;
using Worm.Ui.Core.Reports;
using Worm.Expressions;

namespace Worm.Ui.Core
{
	public abstract class InFilterBase:EditFilterBase
	{
		protected InFilterBase(string arguments, UiFilter uiFilter)
			: base(arguments, uiFilter) {
			Arguments = ParseArguments(arguments);
			IsValid = true;
		}

		public override string Expression {
			get {
				return SqlOperator + "(" + Value + ")";
			}
		}

		public override string Value {
			get {
				return Join(Arguments);
			}
		}

		protected override System.Linq.Expressions.Expression CreateFilterExpression() {
			return null;
		}

		public override string DisplayText {
			get {
				return DataSet.FormatValues(Arguments, ",");
			}
		}

		public override string GetSqlExpression(DbProvider provider) {
			return SqlOperator + " (" + string.Join(",", Arguments.Select(a => GetSqlValue(provider, a))) + ")";
		}
	}
}
