/*
 * Range filter: SetFields takes exactly two non-empty arguments as the inclusive lower and upper
 * bounds and marks the filter valid. The bounds then become a LINQ condition or a SQL BETWEEN
 * clause.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Worm.Provider;

namespace Worm.Ui.Core
{
	[Description("Zakres")]
	public class BetweenFilter:EditFilterBase
	{
		public string ValueFrom = "";
		public string ValueTo = "";

		public BetweenFilter(string arguments, UiFilter uiFilter)
			: base(arguments, uiFilter) {
			SetFields(Arguments);
		}



		public override string Value {
			get {
				if(!IsValid)
					return "";
				// Uses the raw arguments, while the expressions use the trimmed ValueFrom and
				// ValueTo.
				return Arguments[0] + "," + Arguments[1];
			}
		}

		public override string SqlOperator {
			get {
				return "BETWEEN";
			}
		}

		public override string OperatorName { get { return "pomiędzy"; } }
		public override string Expression {
			get {
				return "Between(" + ValueFrom + "," + ValueTo + ")";
			}
		}

		public override bool AllowItemsSource {
			get {
				return false;
			}
		}

		public override string DisplayText {
			get {
				if(!IsValid)
					return base.DisplayText;
				return "Od " + Arguments[0] + " do " + Arguments[1];
			}
		}

		protected override Expression CreateFilterExpression() {
			// Each bound is converted to the field's type and then converted again as a constant,
			// so nullable fields compare too; "10, 20" on an int field gives Field >= 10 AndAlso
			// Field <= 20.
			var fromValue = TypeHelper.ChangeTypeOrDefault(ValueFrom,Field.Type);
			var toValue = TypeHelper.ChangeTypeOrDefault(ValueTo,Field.Type);
			var fromExpression = System.Linq.Expressions.Expression.GreaterThanOrEqual(Field, System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Constant(fromValue),Field.Type));
			var toExpression = System.Linq.Expressions.Expression.LessThanOrEqual(Field, System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Constant(toValue), Field.Type));
			return System.Linq.Expressions.Expression.AndAlso(fromExpression, toExpression);
		}


		public void SetFields(string[] args) {
			// Any other count or an empty bound leaves IsValid false and both values empty.
			if(Arguments.Length != 2)
				return;
			if(string.IsNullOrEmpty(args[0]) || string.IsNullOrEmpty(args[1]))
				return;
			ValueFrom = args[0].Trim();
			ValueTo = args[1].Trim();
			IsValid = true;
		}

		public override string GetSqlExpression(DbProvider provider) {
			// Uses FieldType rather than Field, so report and script filters work too; each bound
			// is formatted by the provider and quoted.
			return " " + SqlOperator + " '" +
				provider.FormatValue(TypeHelper.ChangeTypeOrDefault(ValueFrom, FieldType)) + "' AND '" + provider.FormatValue(TypeHelper.ChangeTypeOrDefault(ValueTo, FieldType)) + "' ";
		}
	}
}
