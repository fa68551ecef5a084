/*
 * Equality filter: it builds an in-memory equality test on the field and supplies "=" for the SQL
 * fragment that EditFilterBase assembles.
 */
using System.ComponentModel;
using System.Linq.Expressions;

namespace Worm.Ui.Core
{
    [Description("Równe")]
    public class EqualsFilter : OneArgumentFilter
    {
        public EqualsFilter( string arguments,UiFilter uiFilter ) : base( arguments,uiFilter )
        {
        }

        public override string OperatorName
        {
            get { return "równe"; }
        }

        public override string Expression
        {
            get { return "Equals(" + Value + ")"; }
        }

        protected override System.Linq.Expressions.Expression CreateFilterExpression()
        {
            // The constant is converted to Field.Type because Expression.Equal throws when its
            // operand types differ, for example an int value against an int? field.
            return System.Linq.Expressions.Expression.Equal( Field, System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Constant( GetValue() ),Field.Type ) );
        }

        public override string SqlOperator
        {
            get { return "="; }
        }
    }
}
