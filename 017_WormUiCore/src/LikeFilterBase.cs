/*
 * Gives pattern-matching filters one shared call to StringExtension.Like, with the field as the
 * first argument and the converted filter value as the second.
 */
using System.Linq.Expressions;
using Worm.Criteria.Core;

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
            var parameter = Expression.Convert( Expression.Constant( value ), Field.Type );
            // This overload of Expression.Call takes a static method. The lookup is by name alone,
            // so only one public Like may exist.
            return Expression.Call( typeof ( StringExtension ).GetMethod( "Like" ), Field, parameter );
        }
    }
}
