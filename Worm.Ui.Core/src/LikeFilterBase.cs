/*
 * Gives pattern-matching filters one shared call to StringExtension.Like, with the field as the
 * first argument and the converted filter value as the second.
 */
using System.Linq.Expressions;

namespace Worm.Ui.Core
{
    public abstract class LikeFilterBase : OneArgumentFilter
    {
        protected LikeFilterBase( string arguments,UiFilter uiFilter ) : base( arguments,uiFilter )
        {
        }

        protected MethodCallExpression LikeExpression()
        {
            object value = GetValue();
            var parameter = System.Linq.Expressions.Expression.Convert( System.Linq.Expressions.Expression.Constant( value ), Field.Type );
            // This overload of Expression.Call takes a static method. The lookup is by name alone,
            // so only one public Like may exist.
            return System.Linq.Expressions.Expression.Call( typeof ( StringExtension ).GetMethod( "Like" ), Field, parameter );
        }
    }
}
