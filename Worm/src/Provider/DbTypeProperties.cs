/*
 * How a CLR type is stored by a provider: its System.Data.DbType (kept as int, so providers may
 * pass their own codes), the SQL type name, the value written instead of null into a non-null
 * column, a default size and scale (-1 when none) and an optional value converter.
 */
using System.Data;

namespace Worm.Provider
{
    public sealed class DbTypeProperties
    {
        /// <summary>
        /// The DbType overloads cast the enum to int and forward to the full constructor, using -1
        /// for a size or scale not given and a null converter.
        /// </summary>
        public DbTypeProperties(DbType dbType, string sqlType, object defaultNonNullValue)
            : this((int)dbType, sqlType, defaultNonNullValue, -1, -1, null)
        {
        }

        public DbTypeProperties(DbType dbType, string sqlType, object defaultNonNullValue, int size)
            : this((int)dbType, sqlType, defaultNonNullValue, size, -1, null)
        {
        }

        public DbTypeProperties(DbType dbType, string sqlType, object defaultNonNullValue, int size, int scale)
            : this((int)dbType, sqlType, defaultNonNullValue, size, scale, null)
        {
        }

        /// <summary>
        /// Gives a converter but no size or scale, so both stay at -1.
        /// </summary>
        public DbTypeProperties(DbType dbType, string sqlType, object defaultNonNullValue, ValueConverter converter)
            : this((int)dbType, sqlType, defaultNonNullValue, -1, -1, converter)
        {
        }

        /// <summary>
        /// The int overloads take a provider's own type code, which need not be a defined DbType
        /// value; they fill the missing parts with -1 and null the same way.
        /// </summary>
        public DbTypeProperties(int dbType, string sqlType, object defaultNonNullValue)
            : this(dbType, sqlType, defaultNonNullValue, -1, -1, null)
        {
        }

        public DbTypeProperties(int dbType, string sqlType, object defaultNonNullValue, int size)
            : this(dbType, sqlType, defaultNonNullValue, size, -1, null)
        {
        }

        public DbTypeProperties(int dbType, string sqlType, object defaultNonNullValue, int size, int scale)
            : this(dbType, sqlType, defaultNonNullValue, size, scale, null)
        {
        }

        public DbTypeProperties(int dbType, string sqlType, object defaultNonNullValue, ValueConverter converter)
            : this(dbType, sqlType, defaultNonNullValue, -1, -1, converter)
        {
        }

        /// <summary>
        /// Stores the arguments as given, with no checks: a null SQL type, a null converter or a
        /// negative size other than -1 is kept unchanged.
        /// </summary>
        public DbTypeProperties(int dbType, string sqlType, object defaultNonNullValue, int size, int scale, ValueConverter converter)
        {
            DbType = dbType;
            SqlType = sqlType;
            DefaultNonNullValue = defaultNonNullValue;
            DefaultSize = size;
            DefaultScale = scale;
            Converter = converter;
        }

        /// <summary>
        /// To compare with a DbType value, cast that value first, e.g. (int)DbType.String.
        /// </summary>
        public int DbType { get; }

        public string SqlType { get; }

        public object DefaultNonNullValue { get; }

        /// <summary>
        /// -1 when no size was given, e.g. after the three-argument constructor.
        /// </summary>
        public int DefaultSize { get; }

        public int DefaultScale { get; }

        /// <summary>
        /// Null unless one of the converter overloads was used.
        /// </summary>
        public ValueConverter Converter { get; }
    }
}
