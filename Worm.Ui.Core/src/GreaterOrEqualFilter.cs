/*
 * Inclusive lower-bound filter: it builds a greater-or-equal comparison for in-memory queries and
 * supplies ">=" for the SQL fragment that EditFilterBase assembles.
 */
using System.ComponentModel;
using System.Linq.Expressions;

namespace Worm.Ui.Core
{
    [Description("Większe lub równe")]
    public class GreaterOrEqualFilter : OneArgumentFilter
    {
        public GreaterOrEqualFilter( string arguments,UiFilter uiFilter ) : base( arguments,uiFilter )
        {
        }

        public override string SqlOperator
        {
            get { return ">="; }
        }
        public override string OperatorName
        {
            get { return "większe lub równe"; }
        }

        public override string Expression
        {
            // With Value "10" this gives GreaterOrEqual(10).
            get { return "GreaterOrEqual(" + Value + ")"; }
        }


        protected override System.Linq.Expressions.Expression CreateFilterExpression()
        {
            // Inclusive comparison: with a value of 5, a field holding 5 passes and 4 fails.
            // Field.Type must define an ordering operator.
            return System.Linq.Expressions.Expression.GreaterThanOrEqual( Field,
                System.Linq.Expressions.Expression.Convert( System.Linq.Expressions.Expression.Constant( GetValue() ), Field.Type ) );
        }
    }
}
