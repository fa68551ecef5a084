/*
 * Strict lower-bound filter: it builds a greater-than comparison for in-memory queries and
 * supplies ">" for the SQL fragment.
 */
using System.ComponentModel;
using System.Linq.Expressions;

namespace Worm.Ui.Core
{
    [Description("Większe")] 
    public class GreaterThanFilter : OneArgumentFilter
    {
        public GreaterThanFilter( string arguments,UiFilter uiFilter ) : base( arguments,uiFilter )
        {
        }

        public override string SqlOperator
        {
            get { return ">"; }
        }

        public override string OperatorName
        {
            get { return "większe"; }
        }

        public override string Expression
        {
            // With Value "10" this gives GreaterThan(10).
            get { return "GreaterThan(" + Value + ")"; }
        }

        protected override System.Linq.Expressions.Expression CreateFilterExpression()
        {
            // Strict comparison: with a value of 5, a field holding 5 fails and 6 passes. The
            // constant is converted to Field.Type so both operands share one type.
            return System.Linq.Expressions.Expression.GreaterThan( Field, System.Linq.Expressions.Expression.Convert( System.Linq.Expressions.Expression.Constant( GetValue() ), Field.Type ) );
        }
    }
}
