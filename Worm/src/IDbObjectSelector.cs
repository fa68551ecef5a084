/*
 * Starting points of a query: a group, nothing, everything, or one field value.
 */
using System.Linq.Expressions;

namespace Worm;

public interface IDbObjectSelector
{
    IDbObjectSelector LParen();
    IDbObjectCommand None();
    IDbObjectCommand All();
    IDbObjectCommand Where(FieldDef field, object? value);
}
