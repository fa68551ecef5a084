/*
 * Contract for turning expression text into a LambdaExpression.
 */
using System.Linq.Expressions;

namespace Worm.Expressions;

public interface IParser
{
    LambdaExpression Parse(string expressionText);
}
