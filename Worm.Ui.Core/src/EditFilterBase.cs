/*
 * Builds a filter's SQL fragment: the operator text a subclass supplies, one space, then a value
 * formatted by the given provider. A date-period field turns every argument into a key and joins
 * them with commas. Every other type formats the single Value, and a boolean field reads any text
 * other than "0" as true.
 */
using System.Linq;
using Worm.Provider;

namespace Worm.Ui.Core
{
    public abstract class EditFilterBase : FilterBase
    {
        public abstract string Value { get; }

        protected EditFilterBase( string arguments,UiFilter uiFilter ) : base( arguments,uiFilter )
        {
        }

      

        protected  string GetSqlFilterValue( DbProvider provider )
        {
            if ( FieldType == typeof( DatePeriod ) )
            {
                return string.Join( ",",
                    Arguments.Select( x =>
                        DateParser.DateQuantDisplayToKey(x)  )  );
            }

            return GetSqlValue( provider,Value );
        }

        protected string GetSqlValue( DbProvider provider, string value )
        {
            if ( FieldType == typeof( bool ) )
            {
                // Only the exact text "0" gives false, so "1", "yes" and "false" all give true.
                return provider.FormatValue( value != "0" );
            }

            // The text is converted to FieldType before formatting, so the provider formats a
            // typed value rather than raw text.
            return provider.FormatValue(TypeHelper.ChangeTypeOrDefault(value, FieldType, null) );
        }

        public override string GetSqlExpression( DbProvider provider )
        {
            return SqlOperator + " " + GetSqlFilterValue( provider );
        }

       protected bool HasOneArgument()
        {
            return Arguments!=null && Arguments.Length==1;
        }
    }
}
