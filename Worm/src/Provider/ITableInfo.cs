/*
 * Table metadata, itself an IDbObject: table name and its columns.
 */
using System.Collections.Generic;

namespace Worm.Provider;

public interface ITableInfo : IDbObject
{
    IEnumerable<IFieldInfo> Columns { get; }
    string Name { get; }
}
