/*
 * Turns one data record into a T; T is covariant.
 */
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace Worm.Queryable;

public interface IMapper<out T>
{
    T Map(IDataRecord record);
}
