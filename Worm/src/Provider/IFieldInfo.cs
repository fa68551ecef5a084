/*
 * Column metadata, itself an IDbObject: column name and DbType.
 */
using System.Data;

namespace Worm.Provider;

public interface IFieldInfo : IDbObject
{
    string ColumnName { get; }
    DbType DataType { get; }
}
